// Stand-in for System.Management.Automation (the Windows PowerShell engine), which is not served here:
// the cmdlet base classes, attributes and parameter types that the cmdlet module calls. What a cmdlet
// writes or asks goes to the host through ICommandRuntime; the host (stubs/PSRunner) binds the
// parameters and runs BeginProcessing/ProcessRecord/EndProcessing.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Security;

[assembly: InternalsVisibleTo("PSRunner")]

namespace System.Management.Automation
{
    public static class VerbsCommon
    {
        public const string Add = "Add";
        public const string Get = "Get";
        public const string New = "New";
        public const string Remove = "Remove";
        public const string Reset = "Reset";
        public const string Set = "Set";
    }

    public static class VerbsData
    {
        public const string Update = "Update";
    }

    /// <summary>What the host does with the output and questions of a running cmdlet.</summary>
    public interface ICommandRuntime
    {
        void WriteObject(object sendToPipeline);
        void WriteWarning(string text);
        void WriteVerbose(string text);
        bool ShouldProcess(string verboseDescription, string verboseWarning, string caption);
    }

    public abstract class Cmdlet
    {
        public ICommandRuntime CommandRuntime { get; set; }

        protected virtual void BeginProcessing() { }
        protected virtual void ProcessRecord() { }
        protected virtual void EndProcessing() { }

        internal void DoBeginProcessing() { BeginProcessing(); }
        internal void DoProcessRecord() { ProcessRecord(); }
        internal void DoEndProcessing() { EndProcessing(); }

        public void WriteObject(object sendToPipeline) { CommandRuntime.WriteObject(sendToPipeline); }
        public void WriteWarning(string text) { CommandRuntime.WriteWarning(text); }
        public void WriteVerbose(string text) { CommandRuntime.WriteVerbose(text); }

        public bool ShouldProcess(string verboseDescription, string verboseWarning, string caption)
        {
            return CommandRuntime.ShouldProcess(verboseDescription, verboseWarning, caption);
        }
    }

    public abstract class PSCmdlet : Cmdlet
    {
        public InvocationInfo MyInvocation { get; } = new InvocationInfo();
    }

    /// <summary>The parameters the host bound, by name, with their values.</summary>
    public class InvocationInfo
    {
        public Dictionary<string, object> BoundParameters { get; } = new Dictionary<string, object>();
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class CmdletAttribute : Attribute
    {
        public CmdletAttribute(string verbName, string nounName)
        {
            VerbName = verbName;
            NounName = nounName;
        }

        public string VerbName { get; }
        public string NounName { get; }
        public bool SupportsShouldProcess { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field, AllowMultiple = true)]
    public sealed class ParameterAttribute : Attribute
    {
        public bool Mandatory { get; set; }
        public int Position { get; set; } = int.MinValue;
        public bool ValueFromPipeline { get; set; }
        public string HelpMessage { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AliasAttribute : Attribute
    {
        public AliasAttribute(params string[] aliasNames) { AliasNames = aliasNames; }
        public string[] AliasNames { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValidateSetAttribute : Attribute
    {
        public ValidateSetAttribute(params string[] validValues) { ValidValues = validValues; }
        public string[] ValidValues { get; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ValidateRangeAttribute : Attribute
    {
        public ValidateRangeAttribute(object minRange, object maxRange)
        {
            MinRange = minRange;
            MaxRange = maxRange;
        }

        public object MinRange { get; }
        public object MaxRange { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class OutputTypeAttribute : Attribute
    {
        public OutputTypeAttribute(params Type[] type) { Type = type; }
        public Type[] Type { get; }
    }

    public struct SwitchParameter
    {
        public SwitchParameter(bool isPresent) { IsPresent = isPresent; }

        public bool IsPresent { get; }

        public static implicit operator bool(SwitchParameter switchParameter) { return switchParameter.IsPresent; }
        public static implicit operator SwitchParameter(bool value) { return new SwitchParameter(value); }
    }

    public sealed class PSCredential
    {
        public PSCredential(string userName, SecureString password)
        {
            UserName = userName;
            Password = password;
        }

        public string UserName { get; }
        public SecureString Password { get; }
    }

    /// <summary>A binding or validation failure of a parameter, reported by the host.</summary>
    public class ParameterBindingException : Exception
    {
        public ParameterBindingException(string message) : base(message) { }
    }
}

namespace System.Management.Automation.Host
{
    /// <summary>The host program (here stubs/PSRunner); named so the module's using directive resolves.</summary>
    public abstract class PSHost { }
}

namespace System.Management.Automation.Runspaces
{
    /// <summary>Named so the module's using directive resolves; the stand-in runs one cmdlet, no runspace.</summary>
    public abstract class Runspace { }
}

namespace Microsoft.PowerShell
{
    /// <summary>Named so the module's using directive resolves.</summary>
    public enum ExecutionPolicy { }
}
