/*
 * Maps IANA time zone names to Windows zone ids and resolves them to TimeZoneInfo, and also offers
 * helpers for stamping, formatting, parsing, comparing, rounding and stepping through DateTime and
 * TimeSpan values. The Windows-to-IANA table is a static field whose values each hold one or more
 * IANA names separated by spaces. At type initialization that table is inverted into an
 * IANA-to-Windows dictionary, which the zone lookups read. IanaTimeZoneToTimeZoneInfo resolves one
 * IANA name through that dictionary, and GetTimeZoneForUse adds two fallbacks: the input as a
 * system zone id, then a default zone. GetTimeZoneIdForUse returns the Id of that result, and the
 * remaining helpers share no state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Lorsalia.Utilities.Generic
{
    /// <summary>
    /// Utility functions for dealing with Dates and Times - <see cref="System.DateTime" />.
    /// </summary>
    public static class TimeUtilities
    {
        /// <summary>
        /// Builds the reverse map by splitting each Windows entry's value on single spaces, so one
        /// Windows id becomes the value for every IANA name listed with it. For example, the
        /// "Romance Standard Time" entry yields five keys, "Europe/Paris" through "Africa/Ceuta",
        /// each mapping back to it. It reads s_WindowsToIana, so it must run only after that field
        /// is set.
        /// </summary>
        private static Dictionary<string, string> InitIanaToWindows()
        {
            // Uses the default ordinal, case-sensitive string comparer, so later lookups must
            // match the IANA spelling exactly; "europe/paris" would not be found.
            Dictionary<string, string> res = new Dictionary<string, string>();
            foreach (var kv in s_WindowsToIana)
            {
                string[] separatedIana = kv.Value.Split(' ');
                foreach (var iana in separatedIana)
                {
                    // Split(' ') turns a doubled, leading or trailing space into an empty token,
                    // which this assertion flags along with the whole offending value.
                    DebuggingNoTranslate.AlwaysAssert(!StringUtilities.IsNullOrWhiteSpace(iana) && iana==iana.Trim(), "Cannot parse {0}", kv.Value);
                    // Add throws ArgumentException when the same IANA name is listed under two
                    // Windows ids. Because this runs from a static field initializer, that failure
                    // surfaces as a TypeInitializationException on first use of the class.
                    res.Add(iana, kv.Key);
                }
            }
            return res;
        }
        #region TimeZone

        /// <summary>
        /// Return TimeZoneInfo instance by IANA
        /// </summary>
        /// <param name="iana"> IANA time zone </param>
        /// <returns> TimeZoneInfo instance </returns>
        static public TimeZoneInfo IanaTimeZoneToTimeZoneInfo(string iana)
        {
            string winTimeZone;
            // Null is the result for every failure path below, so callers must check for it.
            TimeZoneInfo timeZoneInfo = null;

            // TryGetValue throws ArgumentNullException for a null name, which is why
            // GetTimeZoneForUse checks for null before calling here. Windows ids such as "Pacific
            // Standard Time" are not keys in this map and leave the result null.
            if (s_IanaToWindows.TryGetValue(iana, out winTimeZone))
            {
                try
                {
                    // The Windows id from the table may be absent from the running system's zone
                    // store. Only the two exceptions below are turned into a null result; any
                    // other exception from this call propagates to the caller.
                    timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById(winTimeZone);
                }
                catch (TimeZoneNotFoundException)
                {
                    // FERR: IANA timezone not found
                }
                catch (InvalidTimeZoneException)
                {
                    // FERR: timezone not supported in Windows
                }
            }

            return timeZoneInfo;
        }

        #endregion TimeZone 

        /// <summary>
        /// Gets <see cref="TimeZoneInfo"/> by IANA time zone name
        /// or even by <see cref="TimeZoneInfo.Id"/> (will try parsing it as fallback)
        /// In case of failure returns <paramref name="defaultTimeZone"/> or <see cref="TimeZoneInfo.Local"/>
        /// </summary>
        /// <param name="ianaOrMicrosoft">
        /// When null the default time zone is returned
        /// </param>
        /// <param name="defaultTimeZone">When null defaults to <see cref="TimeZoneInfo.Local"/></param>
        /// <returns></returns>
        public static TimeZoneInfo GetTimeZoneForUse(string ianaOrMicrosoft = null, TimeZoneInfo defaultTimeZone = null)
        {
            // Resolution tries three sources in order: the input as an IANA name through the map,
            // the same string as a system zone id, then the default.
            TimeZoneInfo tzi = null;

            if (ianaOrMicrosoft != null)
            {
                // For example, "Europe/Berlin" resolves here to the "W. Europe Standard Time"
                // zone. The string "W. Europe Standard Time" itself misses the map and falls
                // through to the next lookup.
                tzi = TimeUtilities.IanaTimeZoneToTimeZoneInfo(ianaOrMicrosoft);
                if(tzi == null)
                    try
                    {
                        // The empty catch swallows every exception from this lookup, including
                        // not-found and invalid-zone errors. An unknown string such as
                        // "Nowhere/Else" therefore ends up at the default silently rather than
                        // failing.
                        tzi = TimeZoneInfo.FindSystemTimeZoneById(ianaOrMicrosoft);
                    }
                    catch { } // do nothing
            }
            // Reached both for a null input and for an input neither lookup could resolve, so
            // callers cannot tell a bad name from no name.
            if (tzi == null)
                // set to default or TimeZoneInfo.Local
                tzi = defaultTimeZone ?? TimeZoneInfo.Local;

            return tzi;
        }

        /// <summary>
        /// Gets <see cref="TimeZoneInfo.Id"/> by IANA time zone name
        /// or even by <see cref="TimeZoneInfo.Id"/> (will try parsing it as fallback)
        /// In case of failure returns <see cref="TimeZoneInfo.Id"/>
        /// of <see cref="TimeZoneInfo.Local"/> or <paramref name="defaultTimeZone"/>
        /// </summary>
        /// <param name="ianaOrMicrosoft">
        /// When null the default time zone is used
        /// </param>
        /// <param name="defaultTimeZone">When null defaults to <see cref="TimeZoneInfo.Local"/></param>
        /// <returns></returns>
        public static string GetTimeZoneIdForUse(string ianaOrMicrosoft = null, TimeZoneInfo defaultTimeZone = null)
        {
            // GetTimeZoneForUse never returns null, because its last step falls back to
            // TimeZoneInfo.Local, so reading Id here needs no null check.
            return GetTimeZoneForUse(ianaOrMicrosoft, defaultTimeZone).Id;
        }

        #region Local time

        /// <summary>
        /// Returns the local time of the machine
        /// </summary>
        public static DateTime NowLocal
        {
            // DateTime.Now carries Kind Local and reflects the machine's current clock and zone,
            // so results differ between machines and across daylight saving changes.
            get { return DateTime.Now; }
        }

        /// <summary>
        /// Format a human readable timestamp of <see cref="NowLocal"/> with a space at the end
        /// </summary>
        public static string TmStamp
        {
            // No format provider is passed, so the "MMM" month abbreviation follows the current
            // thread culture. H is a 24-hour hour with no leading zero, while minutes and seconds
            // are padded to two digits. The trailing space lets callers put the stamp directly in
            // front of message text.
            get { return NowLocal.ToString("dd-MMM-yyyy H:mm:ss") + " "; }
        }

        #endregion Local time

        #region Specific time functions

        /// <summary>
        /// Round timestamp in UTC and represent as string.
        /// </summary>
        /// <param name="dateTime">Timestamp to round</param>
        /// <returns>Timestamp string in ISO 8601 format (e.g. "2013-01-28T01:47:14.9808294Z")</returns>
        public static string ToUtcString(this DateTime dateTime)
        {
            // .net default format representation gets rid of trailing zeroes
            // which we don't want - see http://msdn.microsoft.com/en-us/library/az4se3k1.aspx#Roundtrip
            return dateTime.ToUniversalTime().ToString("o");
        }

        /// <summary>
        /// Parse timestamp in UTC represented as string.
        /// </summary>
        /// <param name="dateTime">Timestamp to parse</param>
        /// <returns>Valid instance of DateTime</returns>
        public static DateTime FromUtcString(this string dateTime)
        {
            // Parsing with the invariant culture accepts the round-trip strings that ToUtcString
            // writes. A string ending in "Z" comes back with Kind Local, and ToUniversalTime
            // converts it back to UTC. A string without any offset parses as Unspecified and is
            // treated as local time by ToUniversalTime. Null throws ArgumentNullException and
            // unparseable text throws FormatException.
            return DateTime.Parse(dateTime, CultureInfo.InvariantCulture).ToUniversalTime();
        }

        /// <summary>
        /// Check if the difference between two timestamps is not more than specified time in ms.
        /// If both timestamps are null returns true, if only one of them is null returns false
        /// </summary>
        /// <param name="t1">Timestamp1</param>
        /// <param name="t2">Timestamp2</param>
        /// <param name="ms">In miliseconds</param>
        /// <returns>If difference not more than specified value</returns>
        public static bool TimesWithinMsOrNull(DateTime? t1, DateTime? t2, int ms)
        {
            // The lifted == on DateTime? is true when both are null or both hold equal Ticks, so
            // the both-null case returns before Value is touched.
            if (t1 == t2)
                return true;
            // Exactly one side is null here, since the both-null case has already returned true.
            if ((t1 == null) || (t2 == null))
                return false;

            // The bound is inclusive, and the subtraction ignores Kind. For example, values 1500
            // ms apart pass with ms = 1500 and fail with ms = 1000. A negative ms fails for any
            // unequal pair.
            return Math.Abs((t1.Value - t2.Value).TotalMilliseconds) <= ms; 
        }

        /// <summary>
        /// Returns a later datetime of 2.
        /// </summary>
        public static DateTime Max(this DateTime t1, DateTime t2)
        {
            // Comparing Ticks ignores Kind, so a UTC value and a local value are compared by their
            // raw clock readings. On a tie, t2 is returned.
            return (t1.Ticks > t2.Ticks) ? t1 : t2;
        }

        /// <summary>
        /// Returns an earlier datetime of 2.
        /// </summary>
        public static DateTime Min(this DateTime t1, DateTime t2)
        {
            // Uses the same Ticks comparison as Max, and on a tie t2 is returned here as well.
            return (t1.Ticks < t2.Ticks) ? t1 : t2;
        }

        /// <summary>
        /// Round the DateTime to the specified TimeSpan
        /// The Milli/Seconds field seems to be what we want when we diff
        /// </summary>
        /// <param name="dt"> DateTime to round </param>
        /// <param name="d"> TimeSpan indicating what to round to </param>
        /// <returns>DateTime rounded to the nearest TimeSpan </returns>
        public static DateTime Round(this DateTime dt, TimeSpan d)
        {
            // delt becomes 1 when the remainder past the last whole multiple of d is at least half
            // of d, so exact halves round up. For example, with d of one second (10,000,000
            // ticks), a remainder of 5,000,000 ticks rounds up and one of 4,999,999 rounds down.
            int delt = 0;
            // d must be a positive span; zero ticks makes the long modulo throw
            // DivideByZeroException.
            if ((double)(dt.Ticks % d.Ticks) / (double)d.Ticks >= .5) // if more than half
            {
                delt = 1; // round up
            }

            // Integer division truncates to the lower multiple before delt is added, and dt's Kind
            // is carried over. Rounding up a value within half of d of DateTime.MaxValue gives
            // ticks that the constructor rejects with ArgumentOutOfRangeException.
            return new DateTime((dt.Ticks / d.Ticks + delt) * d.Ticks, dt.Kind);
        }

        /// <summary>
        /// Round the TimeSpan to the specified TimeSpan
        /// The Milli/Seconds field seems to be what we want when we diff
        /// </summary>
        /// <param name="dt"> TimeSpan to round </param>
        /// <param name="d"> TimeSpan indicating what to round to </param>
        /// <returns>TimeSpan rounded to the nearest TimeSpan </returns>
        public static TimeSpan Round(this TimeSpan dt, TimeSpan d)
        {
            // Applies the same half-up rule as the DateTime overload to the span's ticks.
            int delt = 0;
            // The C# remainder takes the sign of the dividend, so for a negative dt the fraction
            // is never at or above .5 and the result is truncated toward zero. For example, -1.7 s
            // rounded to one second gives -10,000,000 ticks, which is -1 s.
            if ((double)(dt.Ticks % d.Ticks) / (double)d.Ticks >= .5) // if more than half
            {
                delt = 1; // round up
            }

            return new TimeSpan((dt.Ticks / d.Ticks + delt) * d.Ticks);
        }

        /// <summary>
        /// Round TimeSpan to the second
        /// </summary>
        /// <param name="dt"> The TimeSpan to round </param>
        /// <returns></returns>
        public static TimeSpan RoundSeconds(this TimeSpan dt)
        {
            // For example, 2.5 s becomes 3 s and 2.4999999 s becomes 2 s.
            return Round(dt, TimeSpan.FromSeconds(1));
        }

        /// <summary>
        /// Round the DateTime to start of Week according to the specified DayOfWeek
        /// </summary>
        /// <param name="dt"> The DateTime to round </param>
        /// <param name="startOfWeek"> The DayOfWeek indicating start of week </param>
        /// <returns>Start of the DateTime's week </returns>
        public static DateTime StartOfWeek(this DateTime dt, DayOfWeek startOfWeek)
        {
            // Subtracting the enum values gives a day count from -6 to 6; a Wednesday (3) with a
            // Monday (1) start gives 2.
            int diff = dt.DayOfWeek - startOfWeek;
            // A negative diff means the start day comes later in the enum's Sunday-first order
            // than dt's day, so adding 7 steps back into the previous week. For example, a Sunday
            // (0) with a Monday start gives -1 + 7 = 6 days back.
            if (diff < 0)
            {
                diff += 7;
            }

            // Date drops the time of day after moving back, giving midnight of the week's first
            // day with dt's Kind. A dt already on startOfWeek yields its own midnight.
            return dt.AddDays(-1 * diff).Date;
        }

        #endregion Specific time functions


        // From https://stackoverflow.com/a/16632312/155796
        static Dictionary<string, string> s_WindowsToIana = new Dictionary<string, string>(){ {
    "Dateline Standard Time",
    "Etc/GMT+12"
  }, {
    "UTC-11",
    "Etc/GMT+11" + " " + "Pacific/Pago_Pago" + " " + "Pacific/Niue" + " " + "Pacific/Midway"
  }, {
    "Hawaiian Standard Time",
    "Pacific/Honolulu" + " " + "Pacific/Rarotonga" + " " + "Pacific/Tahiti" + " " + "Pacific/Johnston" + " " + "Etc/GMT+10"
  }, {
    "Alaskan Standard Time",
    "America/Anchorage" + " " + "America/Juneau" + " " + "America/Metlakatla" + " " + "America/Nome" + " " + "America/Sitka" + " " + "America/Yakutat"
  }, {
    "Pacific Standard Time",
    "America/Los_Angeles" + " " + "America/Vancouver" + " " + "America/Dawson" + " " + "America/Whitehorse" + " " + "America/Tijuana" + " " + "America/Santa_Isabel" + " " + "PST8PDT"
  }, {
    "US Mountain Standard Time",
    "America/Phoenix" + " " + "America/Dawson_Creek" + " " + "America/Creston" + " " + "America/Fort_Nelson" + " " + "America/Hermosillo" + " " + "Etc/GMT+7"
  }, {
    "Mountain Standard Time (Mexico)",
    "America/Chihuahua" + " " + "America/Mazatlan"
  }, {
    "Mountain Standard Time",
    "America/Denver" + " " + "America/Edmonton" + " " + "America/Cambridge_Bay" + " " + "America/Inuvik" + " " + "America/Yellowknife" + " " + "America/Ojinaga" + " " + "America/Boise" + " " + "MST7MDT"
  }, {
    "Central America Standard Time",
    "America/Guatemala" + " " + "America/Belize" + " " + "America/Costa_Rica" + " " + "Pacific/Galapagos" + " " + "America/Tegucigalpa" + " " + "America/Managua" + " " + "America/El_Salvador" + " " + "Etc/GMT+6"
  }, {
    "Central Standard Time",
    "America/Chicago" + " " + "America/Winnipeg" + " " + "America/Rainy_River" + " " + "America/Rankin_Inlet" + " " + "America/Resolute" + " " + "America/Matamoros" + " " + "America/Indiana/Knox" + " " + "America/Indiana/Tell_City" + " " + "America/Menominee" + " " + "America/North_Dakota/Beulah" + " " + "America/North_Dakota/Center" + " " + "America/North_Dakota/New_Salem" + " " + "CST6CDT"
  }, {
    "Central Standard Time (Mexico)",
    "America/Mexico_City" + " " + "America/Bahia_Banderas" + " " + "America/Merida" + " " + "America/Monterrey"
  }, {
    "Canada Central Standard Time",
    "America/Regina" + " " + "America/Swift_Current"
  }, {
    "SA Pacific Standard Time",
    "America/Bogota" + " " + "America/Rio_Branco" + " " + "America/Eirunepe" + " " + "America/Coral_Harbour" + " " + "Pacific/Easter" + " " + "America/Guayaquil" + " " + "America/Port-au-Prince" + " " + "America/Jamaica" + " " + "America/Cayman" + " " + "America/Panama" + " " + "America/Lima" + " " + "Etc/GMT+5"
  }, {
    "Eastern Standard Time (Mexico)",
    "America/Cancun"
  }, {
    "Eastern Standard Time",
    "America/New_York" + " " + "America/Nassau" + " " + "America/Toronto" + " " + "America/Iqaluit" + " " + "America/Montreal" + " " + "America/Nipigon" + " " + "America/Pangnirtung" + " " + "America/Thunder_Bay" + " " + "America/Havana" + " " + "America/Detroit" + " " + "America/Indiana/Petersburg" + " " + "America/Indiana/Vincennes" + " " + "America/Indiana/Winamac" + " " + "America/Kentucky/Monticello" + " " + "America/Louisville" + " " + "EST5EDT"
  }, {
    "US Eastern Standard Time",
    "America/Indianapolis" + " " + "America/Indiana/Marengo" + " " + "America/Indiana/Vevay"
  }, {
    "Venezuela Standard Time",
    "America/Caracas"
  }, {
    "Paraguay Standard Time",
    "America/Asuncion"
  }, {
    "Atlantic Standard Time",
    "America/Halifax" + " " + "Atlantic/Bermuda" + " " + "America/Glace_Bay" + " " + "America/Goose_Bay" + " " + "America/Moncton" + " " + "America/Thule"
  }, {
    "Central Brazilian Standard Time",
    "America/Cuiaba" + " " + "America/Campo_Grande"
  }, {
    "SA Western Standard Time",
    "America/La_Paz" + " " + "America/Antigua" + " " + "America/Anguilla" + " " + "America/Aruba" + " " + "America/Barbados" + " " + "America/St_Barthelemy" + " " + "America/Kralendijk" + " " + "America/Manaus" + " " + "America/Boa_Vista" + " " + "America/Porto_Velho" + " " + "America/Blanc-Sablon" + " " + "America/Curacao" + " " + "America/Dominica" + " " + "America/Santo_Domingo" + " " + "America/Grenada" + " " + "America/Guadeloupe" + " " + "America/Guyana" + " " + "America/St_Kitts" + " " + "America/St_Lucia" + " " + "America/Marigot" + " " + "America/Martinique" + " " + "America/Montserrat" + " " + "America/Puerto_Rico" + " " + "America/Lower_Princes" + " " + "America/Grand_Turk" + " " + "America/Port_of_Spain" + " " + "America/St_Vincent" + " " + "America/Tortola" + " " + "America/St_Thomas" + " " + "Etc/GMT+4"
  }, {
    "Newfoundland Standard Time",
    "America/St_Johns"
  }, {
    "E. South America Standard Time",
    "America/Sao_Paulo"
  }, {
    "SA Eastern Standard Time",
    "America/Cayenne" + " " + "Antarctica/Rothera" + " " + "America/Fortaleza" + " " + "America/Araguaina" + " " + "America/Belem" + " " + "America/Maceio" + " " + "America/Recife" + " " + "America/Santarem" + " " + "Atlantic/Stanley" + " " + "America/Paramaribo" + " " + "Etc/GMT+3"
  }, {
    "Argentina Standard Time",
    "America/Buenos_Aires" + " " + "America/Argentina/La_Rioja" + " " + "America/Argentina/Rio_Gallegos" + " " + "America/Argentina/Salta" + " " + "America/Argentina/San_Juan" + " " + "America/Argentina/San_Luis" + " " + "America/Argentina/Tucuman" + " " + "America/Argentina/Ushuaia" + " " + "America/Catamarca" + " " + "America/Cordoba" + " " + "America/Jujuy" + " " + "America/Mendoza"
  }, {
    "Greenland Standard Time",
    "America/Godthab"
  }, {
    "Montevideo Standard Time",
    "America/Montevideo"
  }, {
    "Bahia Standard Time",
    "America/Bahia"
  }, {
    "Pacific SA Standard Time",
    "America/Santiago" + " " + "Antarctica/Palmer"
  }, {
    "UTC-02",
    "Etc/GMT+2" + " " + "America/Noronha" + " " + "Atlantic/South_Georgia"
  }, {
    "Azores Standard Time",
    "Atlantic/Azores" + " " + "America/Scoresbysund"
  }, {
    "Cape Verde Standard Time",
    "Atlantic/Cape_Verde" + " " + "Etc/GMT+1"
  }, {
    "Morocco Standard Time",
    "Africa/Casablanca" + " " + "Africa/El_Aaiun"
  }, {
    "UTC",
    "Etc/GMT" + " " + "America/Danmarkshavn"
  }, {
    "GMT Standard Time",
    "Europe/London" + " " + "Atlantic/Canary" + " " + "Atlantic/Faeroe" + " " + "Europe/Guernsey" + " " + "Europe/Dublin" + " " + "Europe/Isle_of_Man" + " " + "Europe/Jersey" + " " + "Europe/Lisbon" + " " + "Atlantic/Madeira"
  }, {
    "Greenwich Standard Time",
    "Atlantic/Reykjavik" + " " + "Africa/Ouagadougou" + " " + "Africa/Abidjan" + " " + "Africa/Accra" + " " + "Africa/Banjul" + " " + "Africa/Conakry" + " " + "Africa/Bissau" + " " + "Africa/Monrovia" + " " + "Africa/Bamako" + " " + "Africa/Nouakchott" + " " + "Atlantic/St_Helena" + " " + "Africa/Freetown" + " " + "Africa/Dakar" + " " + "Africa/Sao_Tome" + " " + "Africa/Lome"
  }, {
    "W. Europe Standard Time",
    "Europe/Berlin" + " " + "Europe/Andorra" + " " + "Europe/Vienna" + " " + "Europe/Zurich" + " " + "Europe/Busingen" + " " + "Europe/Gibraltar" + " " + "Europe/Rome" + " " + "Europe/Vaduz" + " " + "Europe/Luxembourg" + " " + "Europe/Monaco" + " " + "Europe/Malta" + " " + "Europe/Amsterdam" + " " + "Europe/Oslo" + " " + "Europe/Stockholm" + " " + "Arctic/Longyearbyen" + " " + "Europe/San_Marino" + " " + "Europe/Vatican"
  }, {
    "Central Europe Standard Time",
    "Europe/Budapest" + " " + "Europe/Tirane" + " " + "Europe/Prague" + " " + "Europe/Podgorica" + " " + "Europe/Belgrade" + " " + "Europe/Ljubljana" + " " + "Europe/Bratislava"
  }, {
    "Romance Standard Time",
    "Europe/Paris" + " " + "Europe/Brussels" + " " + "Europe/Copenhagen" + " " + "Europe/Madrid" + " " + "Africa/Ceuta"
  }, {
    "Central European Standard Time",
    "Europe/Warsaw" + " " + "Europe/Sarajevo" + " " + "Europe/Zagreb" + " " + "Europe/Skopje"
  }, {
    "W. Central Africa Standard Time",
    "Africa/Lagos" + " " + "Africa/Luanda" + " " + "Africa/Porto-Novo" + " " + "Africa/Kinshasa" + " " + "Africa/Bangui" + " " + "Africa/Brazzaville" + " " + "Africa/Douala" + " " + "Africa/Algiers" + " " + "Africa/Libreville" + " " + "Africa/Malabo" + " " + "Africa/Niamey" + " " + "Africa/Ndjamena" + " " + "Africa/Tunis" + " " + "Etc/GMT-1"
  }, {
    "Namibia Standard Time",
    "Africa/Windhoek"
  }, {
    "Jordan Standard Time",
    "Asia/Amman"
  }, {
    "GTB Standard Time",
    "Europe/Bucharest" + " " + "Asia/Nicosia" + " " + "Europe/Athens"
  }, {
    "Middle East Standard Time",
    "Asia/Beirut"
  }, {
    "Egypt Standard Time",
    "Africa/Cairo"
  }, {
    "Syria Standard Time",
    "Asia/Damascus"
  }, {
    "E. Europe Standard Time",
    "Europe/Chisinau"
  }, {
    "South Africa Standard Time",
    "Africa/Johannesburg" + " " + "Africa/Bujumbura" + " " + "Africa/Gaborone" + " " + "Africa/Lubumbashi" + " " + "Africa/Maseru" + " " + "Africa/Blantyre" + " " + "Africa/Maputo" + " " + "Africa/Kigali" + " " + "Africa/Mbabane" + " " + "Africa/Lusaka" + " " + "Africa/Harare" + " " + "Etc/GMT-2"
  }, {
    "FLE Standard Time",
    "Europe/Kiev" + " " + "Europe/Mariehamn" + " " + "Europe/Sofia" + " " + "Europe/Tallinn" + " " + "Europe/Helsinki" + " " + "Europe/Vilnius" + " " + "Europe/Riga" + " " + "Europe/Uzhgorod" + " " + "Europe/Zaporozhye"
  }, {
    "Turkey Standard Time",
    "Europe/Istanbul"
  }, {
    "Israel Standard Time",
    "Asia/Jerusalem"
  }, {
    "Kaliningrad Standard Time",
    "Europe/Kaliningrad"
  }, {
    "Libya Standard Time",
    "Africa/Tripoli"
  }, {
    "Arabic Standard Time",
    "Asia/Baghdad"
  }, {
    "Arab Standard Time",
    "Asia/Riyadh" + " " + "Asia/Bahrain" + " " + "Asia/Kuwait" + " " + "Asia/Qatar" + " " + "Asia/Aden"
  }, {
    "Belarus Standard Time",
    "Europe/Minsk"
  }, {
    "Russian Standard Time",
    "Europe/Moscow" + " " + "Europe/Kirov" + " " + "Europe/Simferopol" + " " + "Europe/Volgograd"
  }, {
    "E. Africa Standard Time",
    "Africa/Nairobi" + " " + "Antarctica/Syowa" + " " + "Africa/Djibouti" + " " + "Africa/Asmera" + " " + "Africa/Addis_Ababa" + " " + "Indian/Comoro" + " " + "Indian/Antananarivo" + " " + "Africa/Khartoum" + " " + "Africa/Mogadishu" + " " + "Africa/Juba" + " " + "Africa/Dar_es_Salaam" + " " + "Africa/Kampala" + " " + "Indian/Mayotte" + " " + "Etc/GMT-3"
  }, {
    "Astrakhan Standard Time",
    "Europe/Astrakhan" + " " + "Europe/Ulyanovsk"
  }, {
    "Iran Standard Time",
    "Asia/Tehran"
  }, {
    "Arabian Standard Time",
    "Asia/Dubai" + " " + "Asia/Muscat" + " " + "Etc/GMT-4"
  }, {
    "Azerbaijan Standard Time",
    "Asia/Baku"
  }, {
    "Russia Time Zone 3",
    "Europe/Samara"
  }, {
    "Mauritius Standard Time",
    "Indian/Mauritius" + " " + "Indian/Reunion" + " " + "Indian/Mahe"
  }, {
    "Georgian Standard Time",
    "Asia/Tbilisi"
  }, {
    "Caucasus Standard Time",
    "Asia/Yerevan"
  }, {
    "Afghanistan Standard Time",
    "Asia/Kabul"
  }, {
    "West Asia Standard Time",
    "Asia/Tashkent" + " " + "Antarctica/Mawson" + " " + "Asia/Oral" + " " + "Asia/Aqtau" + " " + "Asia/Aqtobe" + " " + "Indian/Maldives" + " " + "Indian/Kerguelen" + " " + "Asia/Dushanbe" + " " + "Asia/Ashgabat" + " " + "Asia/Samarkand" + " " + "Etc/GMT-5"
  }, {
    "Ekaterinburg Standard Time",
    "Asia/Yekaterinburg"
  }, {
    "Pakistan Standard Time",
    "Asia/Karachi"
  }, {
    "India Standard Time",
    "Asia/Calcutta"
  }, {
    "Sri Lanka Standard Time",
    "Asia/Colombo"
  }, {
    "Nepal Standard Time",
    "Asia/Katmandu"
  }, {
    "Central Asia Standard Time",
    "Asia/Almaty" + " " + "Antarctica/Vostok" + " " + "Asia/Urumqi" + " " + "Indian/Chagos" + " " + "Asia/Bishkek" + " " + "Asia/Qyzylorda" + " " + "Etc/GMT-6"
  }, {
    "Bangladesh Standard Time",
    "Asia/Dhaka" + " " + "Asia/Thimphu"
  }, {
    "N. Central Asia Standard Time",
    "Asia/Novosibirsk" + " " + "Asia/Omsk"
  }, {
    "Altai Standard Time",
    "Asia/Barnaul" + " " + "Asia/Tomsk"
  }, {
    "Myanmar Standard Time",
    "Asia/Rangoon" + " " + "Indian/Cocos"
  }, {
    "SE Asia Standard Time",
    "Asia/Bangkok" + " " + "Antarctica/Davis" + " " + "Indian/Christmas" + " " + "Asia/Jakarta" + " " + "Asia/Pontianak" + " " + "Asia/Phnom_Penh" + " " + "Asia/Vientiane" + " " + "Asia/Saigon" + " " + "Etc/GMT-7"
  }, {
    "North Asia Standard Time",
    "Asia/Krasnoyarsk" + " " + "Asia/Novokuznetsk"
  }, {
    "China Standard Time",
    "Asia/Shanghai" + " " + "Asia/Hong_Kong" + " " + "Asia/Macau"
  }, {
    "North Asia East Standard Time",
    "Asia/Irkutsk"
  }, {
    "Singapore Standard Time",
    "Asia/Singapore" + " " + "Asia/Brunei" + " " + "Asia/Makassar" + " " + "Asia/Kuala_Lumpur" + " " + "Asia/Kuching" + " " + "Asia/Manila" + " " + "Etc/GMT-8"
  }, {
    "W. Australia Standard Time",
    "Australia/Perth" + " " + "Antarctica/Casey"
  }, {
    "Taipei Standard Time",
    "Asia/Taipei"
  }, {
    "Ulaanbaatar Standard Time",
    "Asia/Ulaanbaatar" + " " + "Asia/Choibalsan"
  }, {
    "Transbaikal Standard Time",
    "Asia/Chita"
  }, {
    "North Korea Standard Time",
    "Asia/Pyongyang"
  }, {
    "Tokyo Standard Time",
    "Asia/Tokyo" + " " + "Asia/Jayapura" + " " + "Pacific/Palau" + " " + "Asia/Dili" + " " + "Etc/GMT-9"
  }, {
    "Korea Standard Time",
    "Asia/Seoul"
  }, {
    "Yakutsk Standard Time",
    "Asia/Yakutsk" + " " + "Asia/Khandyga"
  }, {
    "Cen. Australia Standard Time",
    "Australia/Adelaide" + " " + "Australia/Broken_Hill"
  }, {
    "AUS Central Standard Time",
    "Australia/Darwin"
  }, {
    "E. Australia Standard Time",
    "Australia/Brisbane" + " " + "Australia/Lindeman"
  }, {
    "AUS Eastern Standard Time",
    "Australia/Sydney" + " " + "Australia/Melbourne"
  }, {
    "West Pacific Standard Time",
    "Pacific/Port_Moresby" + " " + "Antarctica/DumontDUrville" + " " + "Pacific/Truk" + " " + "Pacific/Guam" + " " + "Pacific/Saipan" + " " + "Etc/GMT-10"
  }, {
    "Tasmania Standard Time",
    "Australia/Hobart" + " " + "Australia/Currie"
  }, {
    "Magadan Standard Time",
    "Asia/Magadan"
  }, {
    "Vladivostok Standard Time",
    "Asia/Vladivostok" + " " + "Asia/Ust-Nera"
  }, {
    "Sakhalin Standard Time",
    "Asia/Sakhalin"
  }, {
    "Russia Time Zone 10",
    "Asia/Srednekolymsk"
  }, {
    "Central Pacific Standard Time",
    "Pacific/Guadalcanal" + " " + "Antarctica/Macquarie" + " " + "Pacific/Ponape" + " " + "Pacific/Kosrae" + " " + "Pacific/Noumea" + " " + "Pacific/Norfolk" + " " + "Pacific/Bougainville" + " " + "Pacific/Efate" + " " + "Etc/GMT-11"
  }, {
    "Russia Time Zone 11",
    "Asia/Kamchatka" + " " + "Asia/Anadyr"
  }, {
    "New Zealand Standard Time",
    "Pacific/Auckland" + " " + "Antarctica/McMurdo"
  }, {
    "UTC+12",
    "Etc/GMT-12" + " " + "Pacific/Tarawa" + " " + "Pacific/Majuro" + " " + "Pacific/Kwajalein" + " " + "Pacific/Nauru" + " " + "Pacific/Funafuti" + " " + "Pacific/Wake" + " " + "Pacific/Wallis"
  }, {
    "Fiji Standard Time",
    "Pacific/Fiji"
  }, {
    "Tonga Standard Time",
    "Pacific/Tongatapu" + " " + "Pacific/Enderbury" + " " + "Pacific/Fakaofo" + " " + "Etc/GMT-13"
  }, {
    "Samoa Standard Time",
    "Pacific/Apia"
  }, {
    "Line Islands Standard Time",
    "Pacific/Kiritimati" + " " + "Etc/GMT-14"
  } };

        /// <summary>
        /// Static field initializers run in textual order, so this line must stay after the
        /// s_WindowsToIana declaration. If it were moved above it, InitIanaToWindows would read a
        /// null table and type initialization would fail.
        /// </summary>
        static Dictionary<string, string> s_IanaToWindows = InitIanaToWindows();

        /// <summary> Yield time ranges between given boundries as tuples </summary>
        public static IEnumerable<Tuple<DateTime, DateTime>> TimeRanges(DateTime minTime, DateTime maxTime, TimeRange by)
        {
            // When minTime is not before maxTime, nothing is yielded. Because this is an iterator,
            // the body does not run until enumeration starts, so the ArgumentException for an
            // unknown range is raised on the first MoveNext rather than at the call.
            if (minTime < maxTime)
            {
                DateTime curTime = DateTime.MinValue;
                Func<DateTime, DateTime> NextTimeFunc;
                switch (by)
                {
                    case TimeRange.Day:
                        // Starting at midnight of minTime's day means the first range can begin
                        // before minTime. A DateTime built from date parts has Kind Unspecified,
                        // whatever minTime's Kind was.
                        curTime = new DateTime(minTime.Year, minTime.Month, minTime.Day);
                        NextTimeFunc = (d) => { return d.AddDays(1); };
                        break;

                    case TimeRange.Week:
                        curTime = new DateTime(minTime.Year, minTime.Month, minTime.Day);
                        // DayOfWeek.Sunday is 0, so this subtracts minTime's day number and every
                        // week starts on a Sunday; for example, a Thursday (4) steps back 4 days.
                        curTime = curTime.AddDays(- ((int)minTime.DayOfWeek - (int)DayOfWeek.Sunday));
                        NextTimeFunc = (d) => { return d.AddDays(7); };
                        break;

                    case TimeRange.Month:
                        // Starts at the first of minTime's month. AddMonths from day 1 always
                        // lands on day 1 of the next month, so no day clamping occurs.
                        curTime = new DateTime(minTime.Year, minTime.Month, 1);
                        NextTimeFunc = (d) => { return d.AddMonths(1); };
                        break;

                    case TimeRange.Year:
                        // Starts on January 1 of minTime's year and steps one calendar year at a
                        // time.
                        curTime = new DateTime(minTime.Year, 1, 1);
                        NextTimeFunc = (d) => { return d.AddYears(1); };
                        break;

                    default:
                        throw new ArgumentException(string.Format("Unexpected range {0}", by));
                }

                // Each tuple's end equals the next tuple's start, and the loop stops once a start
                // reaches maxTime, so the last end can pass maxTime. For example, with Month, a
                // minTime on the 15th and a maxTime on the 10th of the following month yield two
                // ranges. The first runs from the first of minTime's month to the first of the
                // next, and the second from there to the first of the month after. The comparison
                // with maxTime uses Ticks only and ignores Kind.
                while (curTime < maxTime)
                {
                    // AddDays, AddMonths and AddYears throw ArgumentOutOfRangeException if the
                    // next boundary would pass DateTime.MaxValue.
                    DateTime nextTime = NextTimeFunc(curTime);
                    yield return Tuple.Create(curTime, nextTime);
                    curTime = nextTime;
                }
                NextTimeFunc = null;
            }
        }
    }
}
