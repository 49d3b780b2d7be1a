/*
 * Static helpers that draw random ints, bools and elements from one lazily created shared Random.
 */
using System.Linq;

namespace Quaronix.Flex
{
	public class Randomizer: System.Random
	{
		static Randomizer instance;

		Randomizer()
		{
		}
		
		static Randomizer Instance
		{
			get
			{
				if (instance == null)
				{
					instance = new Randomizer ();
				}
				return instance;
			}
		}
		
		public static int Random(int length)
		{
			return Instance.Next(length);
		}

		public static bool RandomBool()
		{
			return Instance.Next(2) == 0;
		}

        internal static object RandomArray(System.Array listToPickFrom)
		{
            // Random(n) yields 0 to n-1, so an empty array makes ElementAt throw.
            return listToPickFrom.Cast<object>().ElementAt(Random(listToPickFrom.Length));
		}

		internal static T Random<T>(System.Collections.Generic.IEnumerable<T> listToPickFrom)
		{
			// The sequence is enumerated twice, by Count and by ElementAt, so it must yield the
			// same items each time.
			return listToPickFrom.ElementAt(Random(listToPickFrom.Count()));
		}
	}
}
