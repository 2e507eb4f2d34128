namespace Briririo.Zalvimex.Prime
{
    using System;
    using System.Linq;

    /// <summary>
    /// The two arrays are separate, and nothing here ties their lengths or order together.
    /// </summary>
    public class FeatureHealth
    {
        /// <summary>
        /// Feature Name from config
        /// </summary>
        public String[] features;

        /// <summary>
        /// Feature name + Status
        /// </summary>
        public String[] health;
    }
}
