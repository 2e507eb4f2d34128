/*
 * Exception whose Message uses new to hide the base property, so fixed text appears only when it
 * is read through this type.
 */
using System;

namespace IxdaDor.Helpers
{
    public class ThresholdBreachException : Exception
    {
        public new string Message
        {
            get
            {
                return "Threshold Breached.";
            }
        }
    }
}
