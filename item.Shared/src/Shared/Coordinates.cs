/*
 * Converts coordinate text to signed decimal degrees and back. ParseLatitude and ParseLongitude
 * keep only the digits of the input and pick a degree, minute and minute-fraction split from the
 * digit count; for longitude the split also depends on the leading digit and DigitsBeforePoint.
 * They then zero any part that is out of range and negate for S or W; inputs that fit no split are
 * parsed as plain numbers. The output methods truncate degrees toward zero, print absolute values
 * in invariant culture and take the hemisphere letter from the sign of the input.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace item.Shared
{
    public static class Coordinates
    {
        /// <summary>
        /// returns DD.DDDDD as double
        /// </summary>
        /// <param name="input">1234.123 N</param>
        /// <returns></returns>
        public static double ParseLatitude(string input)
        {
            // Any S or s anywhere in the input selects south, but the N check runs second, so a
            // string containing both letters counts as north.
            string direction = "N";
            int degrees = 0;
            int minutes = 0;
            double sekunder = 0;
            bool punktum = false;
            string cleanedString = "";

            if (input.IndexOf("S") >= 0 || input.IndexOf("s") >= 0)
            {
                direction = "S";
            }

            if (input.IndexOf("N") >= 0 || input.IndexOf("n") >= 0)
            {
                direction = "N";
            }

            // A comma separator is treated as a point, so 5512,345 reads like 5512.345; punktum
            // records whether any separator was present.
            input = input.Replace(',', '.');

            if (input.IndexOf(".") >= 0)
            {
                punktum = true;
            }
            else
            {
                punktum = false;
            }

            // Only ASCII digits survive, so spaces, letters, points and a leading minus are all
            // dropped: -5512.345 becomes 5512345 and comes out north.
            foreach (char c in input)
            {
                if (c == '0' || c == '1' || c == '2' || c == '3' || c == '4' || c == '5' || c == '6' || c == '7' || c == '8' || c == '9')
                {
                    cleanedString += c;
                }
            }

            // Seven or more digits are read as DDMM followed by thousandths of a minute; digits
            // past the seventh are ignored.
            if (cleanedString.Length >= 7)
            {
                try
                {
                    // If a conversion throws, parts set before it keep their values and the rest
                    // stay 0.
                    degrees = Convert.ToInt32(cleanedString.Substring(0, 2));
                    minutes = Convert.ToInt32(cleanedString.Substring(2, 2));
                    sekunder = Convert.ToDouble(cleanedString.Substring(4, 3));
                }
                catch (Exception)
                {
                }

                // Thousandths of a minute times 0.06 give seconds: 5512.345 N gives 55, 12 and 345
                // × 0.06 = 20.7 s.
                sekunder = sekunder * 0.06; // Delsdekunder til sekunder
            }
            else if (cleanedString.Length == 6)
            {
                try
                {
                    degrees = Convert.ToInt32(cleanedString.Substring(0, 2));
                    minutes = Convert.ToInt32(cleanedString.Substring(2, 2));
                    sekunder = Convert.ToDouble(cleanedString.Substring(4, 2));
                }
                catch (Exception)
                {
                }

                // With a separator the two digits are hundredths of a minute (34 gives 20.4 s).
                // Without one they are whole seconds unless above 59: 551245 gives 55°12'45 and
                // 551275 gives 75 × 0.6 = 45 s.
                if (punktum || sekunder > 59)
                {
                    sekunder = sekunder * 0.6; // Delsekunder til sekunder
                }
            }
            else if (cleanedString.Length == 5)
            {
                try
                {
                    degrees = Convert.ToInt32(cleanedString.Substring(0, 2));
                    minutes = Convert.ToInt32(cleanedString.Substring(2, 2));
                    // One fraction digit is tenths of a minute, raised to hundredths by ×10 and
                    // then scaled: 5512.3 gives 30 × 0.6 = 18 s.
                    sekunder = Convert.ToDouble(cleanedString.Substring(4, 1)) * 10;
                    punktum = true;
                }
                catch (Exception)
                {
                }

                sekunder = sekunder * 0.6; // Delsekunder til sekunder
            }
            else if (cleanedString.Length == 4 && !punktum)
            {
                try
                {
                    // Four digits without a separator read as DDMM, so 5512 gives 55°12'; with a
                    // separator, such as 55.12, they go to the plain-number path.
                    degrees = Convert.ToInt32(cleanedString.Substring(0, 2));
                    minutes = Convert.ToInt32(cleanedString.Substring(2, 2));
                    sekunder = 0;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    // Plain-number path for fewer than four digits or four with a separator. A
                    // bare number, including a leading minus, is returned unchanged, so 55.12
                    // gives 55.12. A hemisphere letter makes double.Parse throw; letters and
                    // spaces are then trimmed from the ends and the sign applied, so 33.5 S gives
                    // -33.5. If that also fails, the zero parts fall through and the result is 0.
                    return double.Parse(input, System.Globalization.CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    double plain;
                    if (double.TryParse(input.Trim('N', 'n', 'S', 's', ' '), NumberStyles.Float, CultureInfo.InvariantCulture, out plain))
                    {
                        return direction == "N" ? plain : plain * -1;
                    }
                }
            }

            // Out-of-range parts are zeroed, not rejected: 9512.345 has 95°, which becomes 0,
            // leaving 0.20575.
            if (degrees > 90 || degrees < 0)
            {
                degrees = 0;
            }

            if (minutes > 59 || minutes < 0)
            {
                minutes = 0;
            }

            if (sekunder > 99 || sekunder < 0)
            {
                sekunder = 0;
            }

            if (direction == "N")
            {
                // The factors are about 1/60 and 1/3600: 55 + 12/60 + 20.7/3600 ≈ 55.20575.
                return (degrees + (minutes * 0.01666666753590107D) + sekunder * 0.00027777778450399637D);
            }

            return (degrees + (minutes * 0.01666666753590107D) + sekunder * 0.00027777778450399637D) * -1;
        }

        /// <summary>
        /// returns DD.DDDDD as double
        /// </summary>
        /// <param name="input">1234.123 E</param>
        /// <returns></returns>
        public static double ParseLongitude(string input)
        {
            // Same steps as ParseLatitude with E and W, where E wins when both letters occur;
            // degrees take two or three digits, chosen per branch below.
            string direction = "E";
            int degrees = 0;
            int minutes = 0;
            double sekunder = 0;
            bool punktum = false;
            string cleanedString = "";

            if (input.IndexOf("W") >= 0 || input.IndexOf("w") >= 0)
            {
                direction = "W";
            }

            if (input.IndexOf("E") >= 0 || input.IndexOf("e") >= 0)
            {
                direction = "E";
            }

            input = input.Replace(',', '.');

            if (input.IndexOf(".") >= 0)
            {
                punktum = true;
            }
            else
            {
                punktum = false;
            }

            foreach (char c in input)
            {
                if (c == '0' || c == '1' || c == '2' || c == '3' || c == '4' || c == '5' || c == '6' || c == '7' || c == '8' || c == '9')
                {
                    cleanedString += c;
                }
            }

            // Eight or more digits. Degrees take three digits when the first digit is 0, or when
            // it is 1 and the count of digits before the separator is not four: 10512.345 gives
            // 105°12' plus 345 × 0.06 = 20.7 s. Otherwise degrees take two digits and only two
            // fraction digits are read, as hundredths: 1012.3456 gives 10°12' plus 34 × 0.6 = 20.4
            // s.
            if (cleanedString.Length >= 8)
            {
                // DigitsBeforePoint sees the input after the comma replacement, so a comma
                // separator counts as a point here.
                if (cleanedString[0] == '0' || (cleanedString[0] == '1' && DigitsBeforePoint(input) != 4))
                {
                    try
                    {
                        degrees = Convert.ToInt32(cleanedString.Substring(0, 3));
                        minutes = Convert.ToInt32(cleanedString.Substring(3, 2));
                        sekunder = Convert.ToDouble(cleanedString.Substring(5, 3));
                        sekunder = sekunder * 0.06; // Delsdekunder til sekunder
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        degrees = Convert.ToInt32(cleanedString.Substring(0, 2));
                        minutes = Convert.ToInt32(cleanedString.Substring(2, 2));
                        sekunder = Convert.ToDouble(cleanedString.Substring(4, 2));
                        sekunder = sekunder * 0.6; // Delsekunder til sekunder
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (cleanedString.Length == 7)
            {
                // Seven digits, with the same degree test: 10512.34 gives 105°12' with 34
                // hundredths, while 1012.345 or 5512.345 use two-digit degrees and three
                // thousandths digits.
                if (cleanedString[0] == '0' || (cleanedString[0] == '1' && DigitsBeforePoint(input) != 4))
                {
                    try
                    {
                        degrees = Convert.ToInt32(cleanedString.Substring(0, 3));
                        minutes = Convert.ToInt32(cleanedString.Substring(3, 2));
                        sekunder = Convert.ToDouble(cleanedString.Substring(5, 2));
                        // Without a separator the two digits stay whole seconds unless above 59:
                        // 1051245 gives 105°12'45.
                        if (punktum || sekunder > 59)
                        {
                            sekunder = sekunder * 0.6;
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        degrees = Convert.ToInt32(cleanedString.Substring(0, 2));
                        minutes = Convert.ToInt32(cleanedString.Substring(2, 2));
                        sekunder = Convert.ToDouble(cleanedString.Substring(4, 3));
                        sekunder = (sekunder * 0.06); // Delsekunder til sekunder
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            else if (cleanedString.Length == 6)
            {
                // Six digits: 10512.3 gives 105°12' with tenth 3 raised to 30, and 1012.34 gives
                // 10°12' with 34 hundredths. Without a separator, 101234 has six digits before the
                // absent point, so it reads as 101°23' with tenth 4.
                if (cleanedString[0] == '0' || (cleanedString[0] == '1' && DigitsBeforePoint(input) != 4))
                {
                    try
                    {
                        degrees = Convert.ToInt32(cleanedString.Substring(0, 3));
                        minutes = Convert.ToInt32(cleanedString.Substring(3, 2));
                        sekunder = Convert.ToDouble(cleanedString.Substring(5, 1)) * 10;
                        punktum = true;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        degrees = Convert.ToInt32(cleanedString.Substring(0, 2));
                        minutes = Convert.ToInt32(cleanedString.Substring(2, 2));
                        sekunder = Convert.ToDouble(cleanedString.Substring(4, 2));
                    }
                    catch (Exception)
                    {
                    }
                }
                // Shared scaling for both six-digit splits; the three-digit branch sets punktum,
                // so its tenths value is always scaled, 30 × 0.6 = 18 s.
                if (punktum || sekunder > 59)
                {
                    sekunder = sekunder * 0.6;
                }
            }
            else if (cleanedString.Length == 5 && !punktum)
            {
                // Five digits, only without a separator. Here a leading 0 or 1 alone selects
                // three-digit degrees, with no DigitsBeforePoint test, so 10512 gives 105°12'00.
                // Otherwise 55123 gives 55°12' with tenth 3, and 30 × 0.6 = 18 s.
                if (cleanedString[0] == '0' || cleanedString[0] == '1')
                {
                    try
                    {
                        degrees = Convert.ToInt32(cleanedString.Substring(0, 3));
                        minutes = Convert.ToInt32(cleanedString.Substring(3, 2));
                        sekunder = 0;
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    try
                    {
                        degrees = Convert.ToInt32(cleanedString.Substring(0, 2));
                        minutes = Convert.ToInt32(cleanedString.Substring(2, 2));
                        sekunder = Convert.ToDouble(cleanedString.Substring(4, 1)) * 10;
                        punktum = true;
                    }
                    catch (Exception)
                    {
                    }
                }
                if (punktum || sekunder > 59)
                {
                    sekunder = sekunder * 0.6;
                }
            }
            else if (cleanedString.Length == 4 && !punktum)
            {
                // Four digits without a separator: 5512 gives 55°12'.
                try
                {
                    degrees = Convert.ToInt32(cleanedString.Substring(0, 2));
                    minutes = Convert.ToInt32(cleanedString.Substring(2, 2));
                    sekunder = 0;
                }
                catch (Exception)
                {
                }
            }
            else
            {
                try
                {
                    // Same plain-number fallback as for latitude: 105.12 gives 105.12, 73.9 W
                    // gives -73.9, and the result is 0 when both parses fail.
                    return double.Parse(input, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    double plain;
                    if (double.TryParse(input.Trim('E', 'e', 'W', 'w', ' '), NumberStyles.Float, CultureInfo.InvariantCulture, out plain))
                    {
                        return direction == "E" ? plain : plain * -1;
                    }
                }
            }

            // Longitude degrees may reach 180; larger values are zeroed, like minutes above 59.
            if (degrees > 180 || degrees < 0)
            {
                degrees = 0;
            }

            if (minutes > 59 || minutes < 0)
            {
                minutes = 0;
            }

            if (sekunder > 99 || sekunder < 0)
            {
                sekunder = 0;
            }

            if (direction == "E")
            {
                return (degrees + (minutes * 0.01666666753590107D) + sekunder * 0.00027777778450399637D);
            }

            return (degrees + (minutes * 0.01666666753590107D) + sekunder * 0.00027777778450399637D) * -1;
        }

        /// <summary>
        /// Counts ASCII digits up to the first point, skipping other characters, and counts every
        /// digit when there is no point: 1012.345 E gives 4, 10512 gives 5.
        /// </summary>
        private static int DigitsBeforePoint(string input)
        {
            int count = 0;
            foreach (char c in input)
            {
                if (c == '.')
                {
                    break;
                }
                if (c >= '0' && c <= '9')
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>
        /// <para>Degree Minutes Seconds</para>
        /// <para>Only to be used for ASCII output</para>
        /// </summary>
        /// <param name="_lon"></param>
        /// <param name="_lat"></param>
        /// <returns></returns>
        public static KeyValuePair<string, string> OutputCoordinateAsString_DegreeMinutesSeconds(double _lon, double _lat)
        {
            // Key is the latitude string and Value the longitude, although the parameters come
            // longitude first; if a Format call throws, that half keeps its zero default.
            string lath = "00°00'00 N";
            string lonh = "000°00'00 E";

            // Casts truncate toward zero, so for a negative input the degrees, minutes and seconds
            // are all zero or negative. They are printed as absolute values, with the hemisphere
            // taken from the sign of _lat, so -0.5 gives 00°30'00 S. For 55.20575: 55°, 12' and
            // round(20.7) = 21 s.
            int lat_deg = (int)_lat;
            int lat_mins = (int)((_lat - lat_deg) * 60.0f);
            int lat_sec = (int)System.Math.Round((_lat - lat_deg - lat_mins / 60.0) * 3600.0f);

            // Rounding can yield 60 s, which the loops carry upward: 10.99999 gives 59' and
            // round(59.96) = 60 s, then 60', and finally 11°00'00.
            while (lat_sec > 59)
            {
                lat_mins++;
                lat_sec -= 60;
            }
            // Mirror carries for negative inputs, such as a rounded -60 s.
            while (lat_sec < -59)
            {
                lat_mins--;
                lat_sec += 60;
            }
            while (lat_mins > 59)
            {
                lat_deg++;
                lat_mins -= 60;
            }
            while (lat_mins < -59)
            {
                lat_deg--;
                lat_mins += 60;
            }

            // Longitude goes through the same truncation, rounding and carries as latitude.
            int lon_deg = (int)_lon;
            int lon_mins = (int)((_lon - lon_deg) * 60.0f);
            int lon_sec = (int)System.Math.Round((_lon - lon_deg - lon_mins / 60.0) * 3600.0f);

            while (lon_sec > 59)
            {
                lon_mins++;
                lon_sec -= 60;
            }

            while (lon_sec < -59)
            {
                lon_mins--;
                lon_sec += 60;
            }
            while (lon_mins > 59)
            {
                lon_deg++;
                lon_mins -= 60;
            }
            while (lon_mins < -59)
            {
                lon_deg--;
                lon_mins += 60;
            }

            try
            {
                lath = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:00}°{1:00}'{2:00} {3}", System.Math.Abs(lat_deg), System.Math.Abs(lat_mins), System.Math.Abs(lat_sec), _lat >= 0 ? "N" : "S");
            }
            catch (System.Exception)
            {
            }
            try
            {
                // Degrees are padded to three digits: 5.5 gives 005°30'00 E and -73.9 gives
                // 073°54'00 W.
                lonh = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:000}°{1:00}'{2:00} {3}", System.Math.Abs(lon_deg), System.Math.Abs(lon_mins), System.Math.Abs(lon_sec), _lon >= 0 ? "E" : "W");
            }
            catch (System.Exception)
            {
            }

            return new KeyValuePair<string, string>(lath, lonh);
        }

        /// <summary>
        /// <para>Decimal Minutes</para>
        /// <para>Only to be used for ASCII output</para>
        /// </summary>
        /// <param name="_lon"></param>
        /// <param name="_lat"></param>
        /// <returns></returns>
        public static KeyValuePair<string, string> OutputCoordinateAsString_DecimalMinutes(double _lon, double _lat)
        {
            // No rounding carry here: minutes keep their fraction and Format rounds them to three
            // decimals, so 55.20575 gives 55°12.345 N. Key is latitude, Value longitude.
            string lath = "00°00.000 N";
            string lonh = "000°00.000 E";

            int lat_deg = (int)_lat;
            double lat_mins = (_lat - lat_deg) * 60.0f;

            int lon_deg = (int)_lon;
            double lon_mins = (_lon - lon_deg) * 60.0f;

            try
            {
                lath = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:00}°{1:00.000} {2}", System.Math.Abs(lat_deg), System.Math.Abs(lat_mins), _lat >= 0 ? "N" : "S");
            }
            catch (System.Exception)
            {
            }
            try
            {
                lonh = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:000}°{1:00.000} {2}", System.Math.Abs(lon_deg), System.Math.Abs(lon_mins), _lon >= 0 ? "E" : "W");
            }
            catch (System.Exception)
            {
            }

            return new KeyValuePair<string, string>(lath, lonh);
        }



        /// <summary>
        /// Latitude half of OutputCoordinateAsString_DecimalMinutes: -33.5 gives 33°30.000 S, and
        /// the default string is returned if Format throws.
        /// </summary>
        public static string ConvertLatitudeToString_DecimalMinutes( double _lat)
        {
            string lath = "00°00.000 N";

            int lat_deg = (int)_lat;
            double lat_mins = (_lat - lat_deg) * 60.0f;


            try
            {
                lath = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:00}°{1:00.000} {2}", System.Math.Abs(lat_deg), System.Math.Abs(lat_mins), _lat >= 0 ? "N" : "S");
            }
            catch (System.Exception)
            {
            }
           

            return lath;
        }

        /// <summary>
        /// Longitude half with three-digit degree padding: 5.5 gives 005°30.000 E and -73.9 gives
        /// 073°54.000 W.
        /// </summary>
        public static string ConvertLongitudeToString_DecimalMinutes( double _lon)
        {

            string lonh = "000°00.000 E";
            int lon_deg = (int)_lon;
            double lon_mins = (_lon - lon_deg) * 60.0f;

            try
            {
                lonh = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:000}°{1:00.000} {2}", System.Math.Abs(lon_deg), System.Math.Abs(lon_mins), _lon >= 0 ? "E" : "W");
            }
            catch (System.Exception)
            {
            }

            return lonh;
        }

    }
}
