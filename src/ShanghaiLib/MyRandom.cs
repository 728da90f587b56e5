/*
 * A seeded linear congruential generator whose step masks to 31 bits and shifts right by 3, so
 * Next returns 0 to 2^28 − 1.
 */
using UnityEngine;
using System;

namespace ShanghaiLib
{
	public class MyRandom
	{
		int _seed;
		int srand;

		public MyRandom ()
		{
			Seed = DateTime.Now.Millisecond;
		}

		public MyRandom (int seed)
		{
			Seed = seed;
		}


		public int Seed {
			set {
				_seed = Math.Abs(value);
				srand = _seed;
			}
			get{ return _seed;}
		}

		public int Next()
		{
			srand = srand*1103515245+12345;
			srand &= 0x7FFFFFFF;
			srand >>=3;
			return Math.Abs(srand);
		}

		public int Next(int maxvalue)
		{
			if (maxvalue <= 0) return 0;
			// Next(max) gives 0 to max − 1, Next(min, max) gives min to max − 1, and empty ranges
			// return 0.
			return ((Next() + 1) % maxvalue);
		}


		public int Next(int minvalue, int maxvalue)
		{
			if (maxvalue - minvalue<= 0) return 0;
			return ((Next() + 1) % (maxvalue - minvalue) + minvalue);
		}


	}
}
