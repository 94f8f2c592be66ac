using System;

namespace Microsoft.MobileDevices.Utils
{
    /// <summary>
    /// Parses the Command Line.
    /// </summary>
    public class CommandLine
    {
        /// <summary>
        /// The delegate used to declare the Code to call whenever a command is reached!
        /// </summary>
        /// <param name="Command">The command that was found.</param>
        /// <param name="Data">The data associated with the command.</param>
        /// <returns>True on success!</returns>
        public delegate bool ParseArgs(string Command, string Data);

        private const string tokens = "/-";	// Tokens in use for parameters.
        private string [] args = new string[0];	// Non Modifyable list o' params

        public CommandLine()
        {
        }

        /// <summary>
        /// The array is kept as given, not copied, so later changes by the caller show up in
        /// parsing and in ToString.
        /// </summary>
        public CommandLine(string[] args)
        {
            this.args = args;
        }

        public override string ToString()
        {
            string s = "";
            foreach(string a in args)
            {
                s = s + a + " ";
            }
            return s.Trim();
        }

        /// <summary>
        /// This function extracts commands from a command line. When found, the designated method 
        /// is called to process the Command with it's corresponding data.
        /// </summary>
        /// <param name="parseargs">The method to call.</param>
        /// <returns>true upon successful completion of the function.</returns>
        public bool Parse(ParseArgs parseargs)
        {
            // With no arguments the callback still runs once, with a null command and null data,
            // and its result becomes the return value.
            if(args.Length < 1)
            {
                return(parseargs(null, null));
            }
            
            // A switch eats the next entry as its data unless that entry starts with a token, so
            // "/a x /b" gives (a, x) then (b, "").
            for(int i = 0; i < args.GetLength(0); i++)
            {
                // Declare and set to current token
                string command = args[i];
                string data	= "";
                
                // Check to see if there is a set of data next to us.
                if(i+1 < args.GetLength(0))
                    data = args[i + 1];
                                                        
                // Every entry reached here must be a command; data values are skipped below.

                if(IsCommand(command) == false)
                {
                    // A bare value with no preceding switch, such as the first entry "x" in "x
                    // /a", is rejected here.
                    ArgumentException a = new ArgumentException("Invalid argument!" + command);
                    throw a;
                }

                // Strip away the parameter token and anything else we need to!
                command = command.Remove(0, 1);

                if(IsCommand(data))
                {
                    // If the argument is another Command, then we don't want to include that with us!
                    // Set our data to empty, but don't raise the counter, since we aren't going to use it!
                    data = "";
                }
                else 
                {
                    // Increment to skip the associated data!
                    i++;
                }

                // A callback that rejects its argument ends the parse with false.
                if (!parseargs(command, data))
                    return(false);
            }

            return(true);

        }

        /// <summary>
        /// Determines if the specified command is a command or not. The only way it can be a command is if the 
        /// first character is a "/" or a "-". Otherwise, it is not. Perfect for determining if some data is associated with 
        /// a command or if there's just another command right after this command and thusly, no data!
        /// </summary>
        /// <param name="command">The command to determine the status of!</param>
        /// <returns>true if this is a command!</returns>
        private bool IsCommand(string command)
        {
            // Always, always return false on an empty parameter!
            if(0 == command.CompareTo("")){ return false; }
            // Only the first character is checked, so a lone "-" or "/" counts as a command and
            // becomes an empty command name.
            return ((tokens.IndexOf(command[0]) < 0 ) ? false : true);
        }


    }
}
