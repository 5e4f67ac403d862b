/*
 * Reads the startup arguments for a "-profile" switch: its presence sets IsProfile, and the next
 * argument becomes ProfileName unless it is missing or begins with a dash.
 */
using System;
using System.Linq;
using System.Windows;    

namespace Alnotor.RFID.KIZ.WPF.CommandLineParams
{
   public  class CommandLineParametrs
    {

       public bool IsProfile { get; private set; }
        public string ProfileName { get; private set; }
        public CommandLineParametrs(StartupEventArgs e)
        {
            foreach (string arg in e.Args)
            {
                if (arg == "-profile")
                {
                  
                
                    IsProfile = true;

                    int i = Array.IndexOf(e.Args, arg);
                    // ElementAtOrDefault gives null when "-profile" is the last argument, which
                    // leaves ProfileName null.
                    string profileName = e.Args.ElementAtOrDefault(i + 1);
                    if (profileName != null && !profileName.StartsWith("-"))
                    {
                        ProfileName = profileName;
                    }                    
                }
            }            
        }
    }
}
