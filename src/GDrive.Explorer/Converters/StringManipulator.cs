using System;

namespace GDrive.Explorer.Converters
{
    public class StringManipulator
    {
        /// <summary>
        /// Compact All Results as per the Property intLengthOfString .
        /// In Addition to Removing Spaces, Adds symbol(s) to let know that this is indeed a Shrinked string
        /// </summary>
        /// <param name="strResult">Input String you need to shrink</param>
        /// <param name="intLengthOfString">Max Length of String</param>
        public static string ShrinkString(string strResult, int intLengthOfString)
        {
            // Trim runs outside the try, so a null input throws to the caller.
            string Result = strResult.Trim();
            try
            {
                if (Result.Length > 0)
                {
                    if (Result.Length > intLengthOfString)
                    {
                        // The result is exactly intLengthOfString long, e.g. "abcdefgh" with 6
                        // gives "abcd..". A limit below 2 throws inside the try, and the trimmed
                        // input is returned unshortened.
                        Result = Result.Substring(0, intLengthOfString - 2) + "..";
                    }
                }
                else
                {
                    Result = Result.Substring(0, 0);
                }
            }
            catch (System.Exception)
            {
            }
            return Result;
        }

        public static string ShrinkStringMiddle(string strResult, int intLengthOfString)
        {
            string Result = strResult.Trim();
            try
            {
                if (Result.Length > 0)
                {
                    if (Result.Length > intLengthOfString)
                    {
                        int len = intLengthOfString / 2;
                        // With a limit of 20, len is 10: 7 leading chars, the 7-char " . . . " and
                        // the last 10 chars, 24 in all. A limit below 6 throws and returns the
                        // trimmed input.
                        Result = Result.Substring(0, len - 3) + " . . . " + Result.Substring(Result.Length - len, len);
                    }
                }
                else
                {
                    Result = Result.Substring(0, 0);
                }
            }
            catch (System.Exception)
            {
            }
            return Result;
        }
    }
}
