// Stand-in for System.Management.Automation (the Windows PowerShell engine), which is not served here.
// Only the members the product calls. There is no script engine: Invoke runs nothing and returns no output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace System.Management.Automation
{
    public sealed class PowerShell : IDisposable
    {
        private PowerShell() { }

        public static PowerShell Create()
        {
            return new PowerShell();
        }

        public PowerShell AddScript(string script)
        {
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
        private readonly PSMemberInfoCollection<PSPropertyInfo> properties = new PSMemberInfoCollection<PSPropertyInfo>();

        /// <summary>A custom object (as ConvertFrom-Json makes): note properties only.</summary>
        public PSObject()
        {
        }

        public object BaseObject { get; }

        public PSMemberInfoCollection<PSPropertyInfo> Properties
        {
            get { return properties; }
        }
    }

    public abstract class PSPropertyInfo
    {
        public string Name { get; protected set; }
        public abstract object Value { get; set; }
    }

    public class PSNoteProperty : PSPropertyInfo
    {
        public PSNoteProperty(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public override object Value { get; set; }
    }

    public class PSMemberInfoCollection<T> : IEnumerable<T> where T : PSPropertyInfo
    {
        private readonly List<T> members = new List<T>();

        public void Add(T member)
        {
            members.Add(member);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return members.GetEnumerator();
        }

        Collections.IEnumerator Collections.IEnumerable.GetEnumerator()
        {
            return members.GetEnumerator();
        }
    }
}
