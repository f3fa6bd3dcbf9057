// Stand-in for the host's script base class: the host starts a script through Run.
using System;

namespace JDA.Intactix.Automation
{
    [Serializable]
    public abstract class Script
    {
        public abstract void Run(bool isSilentMode = true);
    }
}
