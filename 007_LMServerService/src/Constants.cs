namespace LMServerService
{
    public static class Constants
    {
        public static class HttpHeaders
        {
            /// <summary>
            /// Header of GET policies/ismodified carrying the time stamp of the policy file.
            /// </summary>
            public const string PolicyStatusModifiedTS = "X-PolicyStatus-ModifiedTS";
        }
    }
}
