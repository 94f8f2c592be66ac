/*
 * Holds a string that is either given directly or loaded lazily through IrString by module name
 * and key, caching the first successful load. ToString and the implicit conversion both go through
 * Load.
 */
using System;

namespace Microsoft.MobileDevices.MobilityToolKit
{
    public class IdnString
    {
        private string key;
        private string moduleName;
        protected string val = null;
        private bool convertToMui = true;

        protected IdnString()
        {
        }

        public IdnString(string moduleName, string key, bool convertToMui)
        {
            this.convertToMui = convertToMui;
            this.key = key;
            this.moduleName = moduleName;
        }

        public IdnString(string moduleName, string key)
            : this(moduleName, key, true)
        {
        }

        public IdnString(string val)
        {
            key = null;
            moduleName = null;
            this.val = val;
        }

        public override string ToString()
        {
            return Load();
        }

        /// <summary>
        /// Converting a null IdnString throws NullReferenceException here.
        /// </summary>
        public static implicit operator string(IdnString s)
        {
            return s.Load();
        }

        /// <summary>
        /// Throws ArgumentException when the lookup returns null, leaving val null so that a later
        /// call tries again.
        /// </summary>
        protected virtual string Load()
        {
            if (val == null)
            {
                IrString idnString = new IrString(moduleName, convertToMui);
                this.val = idnString.Load(key);
                if (val == null)
                {
                    throw new System.ArgumentException("No string could be loaded from module " + moduleName + ", string key " + key);
                }
            }

            return val;
        }
    }
}
