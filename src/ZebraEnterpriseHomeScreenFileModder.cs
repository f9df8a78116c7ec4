/*
 * Reads and toggles the kiosk_mode_enabled entry of an XML file by matching plain line text rather
 * than parsing XML. The constructor only checks that the file exists; its lines are read on first
 * use and cached in dataLines. Reading KioskModeIsEnabled takes the first line containing the
 * opening tag and compares the text between the tags with "1". Setting it rewrites that line in
 * the cached array with the same leading-space indent, then writes all lines back to the file.
 */
using System;
using System.IO;
using System.Linq;

namespace LanvaTix
{
    class ZebraEnterpriseHomeScreenFileModder
    {
        const string KioskModeEnabled = "kiosk_mode_enabled";
        string filename = "/enterprise/usr/enterprisehomescreen.xml";
        string[] dataLines;

        public ZebraEnterpriseHomeScreenFileModder()
        {           
            if (!File.Exists(filename)) {throw new FileNotFoundException("Cannot find " + filename);}
		}

		public bool KioskModeIsEnabled
		{
            get
            {
                string enabled = GetValueFromData(KioskModeEnabled, DataLines);
                return enabled == "1";
            }
            set
            {
                string enabled = value ? "1" : "0";
                ReplaceValueInData(KioskModeEnabled, enabled, DataLines);
                File.WriteAllLines(filename, DataLines); //Save Changes
            }
        }
        /// <summary>
        /// Clearing the cache makes the next DataLines access read the file again.
        /// </summary>
        private void RefreshData()
        {
            dataLines = null;
        }
        
        private string[] DataLines
        {
            get
            {
                if (dataLines == null) { dataLines = File.ReadAllLines(filename);}                
                return dataLines;
            }
        }

        private string GetLine(string name, string[] data)
        {
            string keyStart = "<" + name + ">";
            // Only the first line containing the opening tag counts; null when none matches, which
            // both callers turn into an exception.
            return data.FirstOrDefault(f => f.Contains(keyStart));
        }

        private string GetValueFromData(string name, string[] data)
        {
            string line = GetLine(name, data);
            if (line == null) { throw new Exception("Did not find " + name + ".");  }

            return GetValueFromLine (name, line);         
        }

        private void ReplaceValueInData(string name, string value, string[] data)
        {
            string line = GetLine(name, data);
            if (line == null) { throw new Exception("Did not find " + name + "."); }            

            var matchedValue = GetValueFromLine(name, line);
            // An unchanged value leaves the array untouched, though the setter still writes the
            // file.
            if (!value.Equals(matchedValue)) //Only update value if needed
            {
                int index = Array.IndexOf(data, line);
                if (index < 0) { throw new Exception("Line not found in data"); }                
                data[index] = NewLine(indentCount(line), name, value);                
            }
        }

        private int indentCount(string line)
        {
            // Counts leading spaces only, so "    <x>0</x>" gives 4, and a tab ends the count.
            return line.TakeWhile(c => c == ' ').Count();
        }
        private string NewLine(int lengthOfIndent, string name, string value)
        {
            string START = "<" + name + ">";
            string END = "</" + name + ">";
            string Spaces = string.Empty.PadRight(lengthOfIndent);
            return Spaces + START + value + END;
        }
        private string GetValueFromLine(string name, string line)
        {            
            string START = "<" + name + ">";
            string END = "</" + name + ">";
            int startIndex = line.IndexOf(START);
            if (startIndex < 0) {throw new Exception(name + " not found in " + line);  }

            // Keeps text from the opening tag onward and removes both tags, so "  <k>1</k>" yields
            // "1".
            return line.Substring(startIndex).Replace(START, "").Replace(END, "").Trim();       
        }
    }
}
