using System.Collections.Generic;

namespace Shanghai.Tests
{
	// Board layouts in the .dat format: 32 unread bytes, the tile count, then x, y, z, pad per tile.
	static class Layouts
	{
		internal static byte[] Dat(params (int x, int y, int z)[] tiles)
		{
			var bytes = new List<byte>(new byte[32]) { (byte)tiles.Length };
			foreach (var (x, y, z) in tiles)
			{
				bytes.AddRange(new[] { (byte)(sbyte)x, (byte)(sbyte)y, (byte)(sbyte)z, (byte)0 });
			}
			return bytes.ToArray();
		}

		// 48 tiles in four layers, each on the half offsets of the one below.
		internal static byte[] Pyramid48()
		{
			var tiles = new List<(int, int, int)>();
			for (int z = 0; z < 3; z++)
			{
				for (int y = 2 * z; y <= 12 - 2 * z; y += 4)
				{
					for (int x = 2 * z; x <= 20 - 2 * z; x += 4) tiles.Add((x, y, z));
				}
			}
			tiles.Add((10, 6, 3));
			return Dat(tiles.ToArray());
		}
	}
}
