/*
 * Three-valued enum with implicit values NoVal 0, Include 1 and Exclude 2.
 */
using System.CodeDom.Compiler;



namespace Briririo.Zalvimex.Prime.Models
{
    public enum ExtensionType
    {
        NoVal,
        Include,
        Exclude
    }

}
