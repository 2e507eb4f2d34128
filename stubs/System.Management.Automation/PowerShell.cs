// Stand-in for System.Management.Automation (the Windows PowerShell engine), which is not served here.
// Only the members the product calls. There is no script engine: Invoke runs nothing and returns no output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private readonly List<string> scripts = new List<string>();

        private PowerShell() { }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
            scripts.Add(script);
            return this;
        }

        public Collection<PSObject> Invoke()
        {
            return new Collection<PSObject>();
        }

        public void Dispose() { }
    }

    public class PSObject
    {
        public PSObject(object obj)
        {
            BaseObject = obj;
        }

        public object BaseObject { get; }

        public override string ToString()
        {
            return BaseObject?.ToString() ?? string.Empty;
        }
    }
}
