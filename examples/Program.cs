/*
 * Makes one pass over the three libraries against the device that DeviceSetup prepares, printing
 * each result. It writes and then reads back a registry string, prints the device's facts and two
 * problem strings, and passes a timestamp between two DataShare instances opened under one name.
 * It then creates a display window, sets its focusable list by hand, and lets an HtmlControl read
 * the links from that window and move focus.
 */
extern alias MobileDevices;
using System;
using System.Drawing;
using System.Text;
using Microsoft.MobileDevices.MobilityToolKit;
using Microsoft.MobileDevices.Utils;
using Microsoft.WindowsCE.StandIns;
using Microsoft.WindowsCE.Utils;
using DataShare = MobileDevices::Microsoft.MobileDevices.Utils.DataShare;

/// <summary>
/// Calls a few jobs of the three libraries on the stand-in device and prints what came back.
/// </summary>
class Program
{
    static void Main()
    {
        // Microsoft.MobileDevices.Utils: the registry, the device's facts and a problem string.
        Registry.WriteRegString(Registry.HKEY_CURRENT_USER, @"Software\Example", "Greeting", "Hello from the device", 0);
        // The capacity of 256 is passed as the read's maximum length, so a longer stored value
        // cannot overrun the buffer.
        StringBuilder greeting = new StringBuilder(256);
        Registry.ReadRegString(Registry.HKEY_CURRENT_USER, @"Software\Example", "Greeting", greeting, greeting.Capacity);
        Console.WriteLine("Registry value:  " + greeting);

        DeviceInformation device = DeviceInformation.Device;
        // ScreenSize is printed as separate Width and Height values to give the form 240x320.
        Console.WriteLine("Device:          {0} ({1}, {2}), CPU {3}, screen {4}x{5}, language {6}",
            device.Name, device.Platform, device.Product, device.Cpu, device.ScreenSize.Width, device.ScreenSize.Height, device.Language);
        Console.WriteLine("Device ID:       " + device.DeviceID);
        Console.WriteLine("Problem string:  " + InternationalProblemString.ProblemStringForScenario("1041", TestScenario.Filename)
            + " (Japanese file names), " + InternationalProblemString.ProblemStringForScenario(TestScenario.General) + " (device language)");

        // Microsoft.MobileDevices: a value shared between two DataShare instances of one name.
        using (DataShare writer = new DataShare("Example-Share"), reader = new DataShare("Example-Share"))
        {
            // The reader sees the value even though only the writer set it, because both instances
            // open the share named Example-Share; the sortable "s" format keeps the text
            // independent of culture.
            writer["LastRun"] = DateTime.Now.ToString("s");
            Console.WriteLine("DataShare value: LastRun = " + reader["LastRun"]);
        }

        // Microsoft.MobileDevices.MobilityToolKit: the links of a page shown in a stand-in HTML view.
        IntPtr view = DeviceSetup.CreateWindow("DISPLAYCLASS", IntPtr.Zero, 0, new Rectangle(0, 26, 240, 268), true);
        // Three focusable elements in page order: a link, a form control with handle 1234 that has
        // focus, and a second link. The rect attributes give left, top, right and bottom, so Home
        // spans 56 by 14 pixels (60 - 4 by 24 - 10).
        DeviceSetup.Set(view, DeviceSetup.Text.Focusable, "<focusable>"
            + "<link><title>Home</title><href>http://example/</href><rect left=\"4\" top=\"10\" right=\"60\" bottom=\"24\"/></link>"
            + "<control hwnd=\"1234\" hasfocus=\"1\"/>"
            + "<link><title>Contact</title><href>http://example/contact</href><rect left=\"4\" top=\"30\" right=\"80\" bottom=\"44\"/></link>"
            + "</focusable>");
        HtmlControl page = new HtmlControl(view);
        HtmlLinks links = page.LinkCollection;
        Console.WriteLine("Page links:      {0}", links.Count);
        for (int i = 0; i < links.Count; i++)
        {
            // Prints each link's focusable index next to its title, target and rectangle, so the
            // printed positions can be compared with the three-element list above.
            Console.WriteLine("  [{0}] {1} -> {2} at {3}", links[i].HtmlFocusableIndex, links[i].Title, links[i].Href, links[i].Rect);
        }
        Console.WriteLine("Focus on link 1: " + page.SetFocusOnLinkAt(1));
    }
}
