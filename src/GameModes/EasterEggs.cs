using System;
using System.Linq;

namespace Quaronix.Flex.GameModes
{
    /// <summary>
    /// Extensions on GameSettings that switch holiday surprises on only when the EasterEggs option
    /// is set.
    /// </summary>
    public static class EasterEggs
    {
        // http://en.wikipedia.org/wiki/List_of_Easter_dates
        static DateTime[] Easters = new DateTime[]{
            // Gregorian calendar switch date was Oct 4-15 1582
            new System.DateTime(2010,  4,  4), new System.DateTime(2011,  4, 24),
            new System.DateTime(2012,  4,  8), new System.DateTime(2013,  3, 31),
            new System.DateTime(2014,  4, 20), new System.DateTime(2015,  4,  5),
            new System.DateTime(2016,  3, 27), new System.DateTime(2017,  4, 16),
            new System.DateTime(2018,  4,  1), new System.DateTime(2019,  4, 21),
            new System.DateTime(2020,  4, 12), new System.DateTime(2021,  4,  4),
            new System.DateTime(2022,  4, 17)};

        /// <summary>
        /// This should only be the case on February 14.
        /// 
        /// Note: Year doesn't matter.
        /// </summary>
        public static bool ShouldDoValentinesDay(this GameSettings settings)
        {
            // DateTime.Today uses the local date and midnight, so the check holds for the whole
            // local day.
            var now = DateTime.Today;
            return now.Month == 2 && now.Day == 14 && settings.EasterEggs;
        }

        /// <summary>
        /// This should only be the case on December 25.
        /// 
        /// Note: Year doesn't matter.
        /// </summary>
        public static bool ShouldDoWinter(this GameSettings settings)
        {
            var now = DateTime.Today;
            return now.Month == 12 && now.Day == 25 && settings.EasterEggs;
        }

        /// <summary>
        /// This should only be the case on Easters
        /// (or what I've categorized as Easters).
        /// </summary>
        public static bool ShouldDoEaster(this GameSettings settings)
        {
            // This works because both the listed dates and Today are at midnight; a listed date
            // that included a time of day would never match.
            return settings.EasterEggs && Easters.Contains(System.DateTime.Today);
        }
    }
}
