/*
 * Formats schedule and age values for display. FrequencyToString turns a five-field cron string
 * into English text, using fancy to pad hours and minutes to two digits. FrequencyToStringLMS
 * formats a JobFrequency from its type, value and execution time. The two Convert methods reduce a
 * millisecond count to whole minutes below 60, else whole hours below 24, else whole days.
 */
using System;
using System.Linq;
using Briririo.Zalvimex.Prime;
using Briririo.Zalvimex.Prime.Models;

namespace PSModules
{
    public static class Utilities
    {
        /// <summary>
        /// Pads a one-character string to two characters, so "5" becomes "05" and "30" is
        /// unchanged; an empty string gives "0".
        /// </summary>
        static string fancy(string s)
        {
            if (s.Length >= 2) return s;
            s = "0" + s;

            return s;
        }

        public static string FrequencyToString(string frequency)
        {
            string[] days ={ "Sunday", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday" };

            string frequencyString = "";
            //frequency string is in the format Min Hour DayOfMonth Month DayOfWeek
            if (frequency == System.String.Empty || frequency.Trim().Length == 0)
            {
                // An empty or whitespace-only string means a job with no repeat.
                frequencyString = "One Time";
                return frequencyString;
            }

            // The string is expected to hold five fields separated by single spaces; with fewer
            // than five fields, the index reads below throw.
            string[] parts = frequency.Split(' ');

            if (parts[2].Equals("*")) //we are not using day of month
            {
                if (parts[4].Equals("*")) //we are not using day of week
                {
                    // For example, "30 9 * * *" gives "Every day at 09 : 30".
                    frequencyString = "Every day at " + fancy(parts[1]) + " : " + fancy(parts[0]);

                    return frequencyString;
                }
                else
                {
                    // "0 18 * * 1" gives "Every Monday at 18 : 00". A value outside 0–6, such as
                    // "1-5", matches no case and falls through to the day-of-month checks below.
                    switch (parts[4])
                    {
                        case "0":
                            return "Every Sunday at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                        case "1":
                            return "Every Monday at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                        case "2":
                            return "Every Tuesday at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                        case "3":
                            return "Every Wednesday at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                        case "4":
                            return "Every Thursday at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                        case "5":
                            return "Every Friday at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                        case "6":
                            return "Every Saturday at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                    }
                }
            }

            int ix = parts[2].IndexOf('/');
            if (ix > 0) //WE ARE DOING SOME KIND OF MODUO DIVISION ON THE DAY OF MONTH!!!
            {
                string numDays = parts[2].Substring(ix + 1);
                if (numDays.Trim().Equals("1"))
                    frequencyString = "Every day at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                else
                    frequencyString = "Every " + numDays + " days at " + fancy(parts[1]) + " : " + fancy(parts[0]);
            }
            else
                if (!parts[2].Equals("*"))
                {
                    //check if the digit came from list of days of month

                    int day;
                    // TryParse fails for lists or ranges such as "1,15"; day then stays 0 and no
                    // suffix is added, giving "Every 1,15 of the month at …".
                    bool singleDay = int.TryParse(parts[2], out day);

                    string suffix = "";

                    // Picks the ordinal suffix: 1, 21 and 31 take st, 2 and 22 take nd, 3 and 23
                    // take rd, and the rest take th, including 11–13. For example, "15" gives
                    // "Every 15th of the month at …".
                    switch (day)
                    {
                        case 1:
                        case 21:
                        case 31:
                            suffix = "st";
                            break;
                        case 2:
                        case 22:
                            suffix = "nd";
                            break;
                        case 3:
                        case 23:
                            suffix = "rd";
                            break;
                        default:
                            suffix = "th";
                            break;
                    }

                    frequencyString = "Every " + parts[2] + (singleDay ? suffix : "") + " of the month at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                }
                else //maybe we are using day of week
                    if (!parts[3].Equals("*"))
                    {
                        // This branch names the days in the day-of-week field, such as "1-5" giving
                        // "Monday-Friday".
                        frequencyString = "Every " + string.Join("", parts[4].Select(c => c >= '0' && c <= '6' ? days[c - '0'] : c.ToString())) + " at " + fancy(parts[1]) + " : " + fancy(parts[0]);
                    }

                    else
                    {
                        //something is wrong with crontab expression, should not arrive here !!
                        frequencyString = "Invalid frequency data : " + frequency;
                    }


            return frequencyString;
        }

        /// <summary>
        /// Any JobType other than the four handled here returns an empty string. For Day, a Value
        /// of "1" reads as every day, and any other Value is placed into the text as it is.
        /// </summary>
        public static string FrequencyToStringLMS(Briririo.Zalvimex.Prime.Models.JobFrequency frequency)
        {
            string frequencyString = "";

            switch (frequency.JobType)
            {
                case (JobType.OneTime):
                    frequencyString = "One Time";
                    break;
                case (JobType.Day):
                    if (frequency.Value == "1")
                    {
                        frequencyString = "Every day at " + frequency.ExecuteAt;
                    }
                    else
                    {
                        frequencyString = "Every " + frequency.Value + " at " + frequency.ExecuteAt;
                    }

                    break;
                case (JobType.Week):
                    frequencyString = "Every " + frequency.Value + " at " + frequency.ExecuteAt;
                    break;
                case (JobType.Month):
                    frequencyString = "Every " + frequency.Value + " of the month at " + frequency.ExecuteAt;
                    break;
            }

            return frequencyString;
        }

        /// <summary>
        /// Returns "N/A" for 0, otherwise one truncated unit with its name.
        /// </summary>
        public static string ConvertModifiedTimeToString(UInt64 timeval)
        {
            //as a config parameter time will be entered in milliseconds
            if (timeval == 0)
            {
                return "N/A";
            }

            //convert to minutes
            UInt64 time = timeval / (1000 * 60);

            // Integer division truncates, so 5,400,000 ms is 90 minutes, which is not below 60,
            // and the hours step gives "1 Hours".
            if (time < (UInt64)60)
            {
                return time.ToString() + " Minutes";
            }

            //convert to hours
            time = timeval / (1000 * 3600);
            if (time < 24)
            {
                return time.ToString() + " Hours";
            }

            //convert to days
            time = timeval / (1000 * 86400);

            // 172,800,000 ms is 2880 minutes and 48 hours, both too large for the earlier checks,
            // so the result is "2 Days".
            return time.ToString() + " Days";

        }
        /// <summary>
        /// Uses the same thresholds as ConvertModifiedTimeToString but returns only the number, so
        /// 60,000 ms (minutes) and 3,600,000 ms (hours) both return 1, and the unit is not part of
        /// the result.
        /// </summary>
        public static UInt64 ConvertStringToModifiedLong(UInt64 timeval)
        {
            //as a config parameter time will be entered in milliseconds
            if (timeval == 0)
            {
                return 0;
            }

            //convert to minutes
            UInt64 time = timeval / (1000 * 60);

            if (time < 60)
            {
                return time;
            }

            //convert to hours
            time = timeval / (1000 * 3600);
            if (time < 24)
            {
                return time;
            }

            //convert to days
            time = timeval / (1000 * 86400);

            return time;

        }

    }
}
