namespace IxdaDor.Models
{
    public enum ExtensionType // indicates how to use the list of extensions, i.e Include or Exclude.
    { NoVal = 0, Include = 1, Exclude = 2 }
}
