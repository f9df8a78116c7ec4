/*
 * Carries one command: a Guid id, the command name and string parameters.
 */
#region --- uitls -----

using System;
using System.Collections.Generic;
#endregion

namespace LanvaTix.Models
{

    [Serializable]
    public class CommandMessage
    {
        public Guid CommandID { get; set; }
        public string Command { get; set; }
        public List<string> Paramters { get; set; }
    }
}
