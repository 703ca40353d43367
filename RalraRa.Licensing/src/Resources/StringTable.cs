/*
 * Holds a fixed table of 123 UTF-8 strings packed into one byte array, which the static
 * constructor unmasks in place, and hands each string out through its own getter. Each GetStringN
 * passes its slot number, a start offset and a byte count to DecodeString. DecodeString builds the
 * string from that slice and stores it in CachedStrings, so later calls skip decoding. The slices
 * are laid end to end: each getter's offset equals the previous offset plus its count, running
 * from byte 0 up to byte 1872. The static constructor runs before any static member is used, so no
 * getter reads masked bytes.
 */
using System.Runtime.InteropServices;

namespace Resources
{
	/// <summary>
	/// The class declares only static fields, so this layout attribute shapes no instance data.
	/// </summary>
	[StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto)]
	internal class StringTable
	{
		/// <summary>
		/// Once the static constructor finishes, this holds the unmasked UTF-8 bytes of every
		/// string, and getters read slices of it by offset and count.
		/// </summary>
		internal static byte[] EncodedBytes;
		/// <summary>
		/// One slot per getter, indexed 0 to 122; a null slot means that string has not been
		/// decoded yet.
		/// </summary>
		internal static string[] CachedStrings;

		/// <summary>
		/// Decodes count bytes from offset as UTF-8, stores the result in slot index and returns
		/// it. Count is in bytes, so a slice with multi-byte characters yields fewer characters
		/// than count. The caller must pass the slot that matches its own getter, or a later call
		/// to that slot's getter would return the wrong cached string.
		/// </summary>
		private static string DecodeString(int index, int offset, int count)
		{
			string value = System.Text.Encoding.UTF8.GetString(EncodedBytes, offset, count);
			CachedStrings[index] = value;
			return value;
		}

		/// <summary>
		/// Runs once, before the first use of any static member, so the array is already unmasked
		/// when the first getter reads it.
		/// </summary>
		static StringTable()
		{
			// Sized to 123 so that slots 0 through 122 line up with GetString0 through
			// GetString122.
			CachedStrings = new string[123];
			EncodedBytes = new byte[]
			{
				218, 217, 193, 223, 207, 219, 201, 230, 199, 218,
				229, 197, 148, 146, 145, 148, 131, 155, 211, 220,
				199, 159, 209, 200, 193, 199, 144, 211, 211, 151,
				148, 215, 243, 255, 237, 250, 160, 219, 195, 207,
				199, 197, 201, 205, 202, 194, 192, 193, 223, 221,
				217, 204, 210, 203, 207, 201, 192, 218, 222, 214,
				216, 216, 192, 212, 186, 187, 164, 160, 173, 174,
				174, 161, 167, 173, 175, 181, 181, 183, 161, 166,
				179, 189, 177, 188, 186, 177, 179, 169, 179, 165,
				177, 184, 186, 182, 182, 185, 143, 152, 145, 154,
				154, 138, 129, 158, 135, 145, 137, 128, 138, 148,
				129, 151, 147, 154, 148, 151, 139, 146, 158, 152,
				128, 156, 149, 156, 152, 152, 154, 144, 127, 101,
				99, 103, 97, 120, 98, 100, 108, 117, 97, 109,
				111, 99, 21, 23, 9, 15, 13, 15, 9, 7,
				5, 13, 1, 3, 0, 1, 4, 7, 4, 5,
				62, 59, 56, 57, 59, 63, 60, 61, 50, 51,
				54, 49, 54, 55, 51, 53, 42, 43, 32, 41,
				46, 47, 37, 51, 127, 122, 119, 99, 119, 99,
				125, 123, 13, 27, 9, 16, 2, 0, 13, 9,
				53, 32, 33, 37, 87, 73, 47, 4, 8, 16,
				25, 10, 23, 40, 21, 19, 22, 28, 7, 50,
				55, 51, 39, 26, 44, 63, 63, 40, 60, 42,
				16, 26, 43, 45, 36, 46, 49, 4, 5, 1,
				9, 52, 62, 45, 41, 62, 46, 56, 14, 24,
				49, 35, 61, 54, 39, 60, 198, 194, 203, 204,
				192, 220, 201, 131, 206, 202, 195, 210, 210, 198,
				208, 192, 148, 217, 209, 215, 237, 203, 221, 201,
				215, 192, 196, 208, 194, 210, 134, 155, 232, 226,
				230, 197, 231, 236, 233, 227, 241, 230, 208, 224,
				255, 235, 235, 228, 254, 187, 227, 185, 210, 246,
				255, 248, 252, 224, 245, 216, 242, 183, 169, 181,
				198, 203, 171, 156, 157, 155, 131, 128, 135, 145,
				192, 220, 198, 203, 196, 166, 149, 150, 136, 152,
				144, 134, 220, 192, 210, 223, 208, 188, 151, 148,
				156, 156, 164, 174, 232, 244, 238, 227, 236, 132,
				177, 176, 181, 164, 162, 134, 176, 229, 231, 251,
				244, 249, 147, 190, 182, 178, 160, 133, 181, 163,
				165, 190, 187, 187, 10, 22, 8, 5, 14, 98,
				67, 73, 87, 79, 69, 82, 6, 26, 4, 65,
				95, 72, 81, 94, 80, 90, 78, 77, 64, 90,
				83, 88, 88, 80, 87, 64, 126, 127, 97, 103,
				105, 125, 105, 125, 109, 113, 116, 114, 98, 127,
				98, 73, 115, 120, 125, 119, 109, 122, 85, 121,
				123, 119, 83, 100, 101, 99, 123, 120, 15, 25,
				11, 28, 29, 27, 3, 0, 7, 17, 35, 14,
				11, 23, 5, 11, 3, 24, 23, 20, 14, 30,
				18, 4, 63, 18, 19, 25, 31, 25, 17, 24,
				43, 40, 32, 32, 32, 42, 5, 62, 49, 54,
				37, 37, 7, 51, 45, 54, 41, 46, 61, 61,
				19, 62, 54, 50, 32, 5, 53, 35, 37, 62,
				59, 59, 199, 202, 194, 198, 220, 226, 195, 201,
				215, 207, 197, 210, 203, 200, 192, 208, 214, 222,
				203, 237, 214, 218, 156, 222, 221, 221, 198, 212,
				196, 195, 209, 199, 170, 172, 243, 185, 243, 168,
				172, 228, 241, 163, 238, 238, 242, 167, 231, 234,
				247, 235, 249, 237, 247, 253, 240, 248, 178, 228,
				249, 229, 254, 183, 224, 253, 143, 203, 156, 144,
				158, 138, 204, 202, 153, 210, 157, 198, 200, 179,
				140, 128, 218, 152, 151, 151, 136, 154, 142, 137,
				151, 129, 208, 214, 141, 199, 137, 210, 234, 168,
				169, 167, 160, 160, 184, 237, 176, 166, 180, 180,
				180, 169, 228, 171, 175, 183, 180, 249, 177, 173,
				252, 188, 242, 153, 163, 190, 184, 148, 187, 187,
				92, 78, 90, 93, 75, 93, 106, 76, 65, 87,
				79, 83, 95, 7, 77, 75, 73, 79, 89, 87,
				93, 90, 18, 81, 119, 117, 67, 26, 7, 65,
				115, 83, 62, 96, 124, 90, 121, 61, 104, 71,
				84, 86, 69, 71, 68, 101, 71, 72, 84, 85,
				32, 54, 112, 40, 43, 75, 112, 38, 115, 37,
				92, 83, 86, 125, 69, 91, 85, 37, 7, 12,
				9, 3, 17, 6, 51, 21, 7, 19, 17, 22,
				55, 20, 28, 28, 94, 66, 92, 81, 82, 39,
				2, 24, 23, 27, 48, 20, 51, 56, 4, 44,
				40, 59, 108, 112, 98, 111, 96, 2, 51, 52,
				48, 42, 55, 62, 42, 23, 63, 50, 57, 125,
				111, 115, 124, 113, 19, 57, 53, 55, 198, 206,
				204, 228, 193, 203, 217, 193, 199, 208, 128, 156,
				134, 139, 132, 233, 211, 216, 221, 215, 205, 218,
				245, 217, 146, 142, 144, 157, 150, 251, 221, 214,
				239, 229, 251, 236, 222, 253, 227, 239, 238, 230,
				237, 161, 187, 167, 168, 165, 206, 233, 241, 248,
				242, 218, 242, 249, 225, 198, 228, 242, 182, 170,
				180, 185, 202, 162, 155, 190, 143, 155, 137, 159,
				143, 130, 146, 138, 180, 130, 149, 144, 147, 137,
				157, 157, 222, 194, 220, 209, 210, 186, 131, 164,
				133, 150, 150, 153, 175, 235, 245, 233, 130, 166,
				175, 168, 172, 176, 165, 130, 174, 162, 167, 174,
				159, 169, 170, 182, 172, 255, 225, 253, 254, 243,
				128, 176, 175, 187, 187, 180, 78, 11, 21, 9,
				2, 15, 101, 94, 116, 66, 76, 72, 66, 7,
				25, 5, 89, 78, 74, 75, 91, 81, 72, 112,
				83, 80, 88, 88, 88, 82, 87, 69, 127, 105,
				103, 104, 124, 107, 104, 100, 113, 104, 48, 49,
				54, 55, 105, 100, 121, 115, 113, 119, 123, 120,
				105, 116, 118, 123, 113, 99, 114, 96, 117, 103,
				15, 8, 7, 4, 30, 0, 2, 8, 12, 23,
				19, 32, 70, 10, 5, 6, 18, 18, 22, 28,
				94, 28, 19, 25, 23, 83, 24, 16, 5, 87,
				17, 13, 43, 40, 60, 37, 55, 111, 108, 46,
				45, 46, 48, 46, 40, 34, 42, 49, 41, 117,
				17, 55, 40, 62, 48, 52, 54, 115, 61, 48,
				53, 63, 61, 59, 207, 139, 203, 198, 202, 202,
				140, 206, 205, 206, 208, 206, 200, 194, 202, 209,
				148, 242, 214, 207, 223, 211, 213, 217, 146, 222,
				209, 210, 222, 222, 218, 208, 170, 232, 231, 237,
				235, 161, 227, 249, 234, 230, 242, 172, 209, 238,
				234, 225, 245, 236, 219, 216, 218, 227, 241, 252,
				241, 251, 249, 255, 243, 235, 226, 164, 150, 151,
				216, 216, 220, 220, 216, 216, 212, 212, 216, 216,
				167, 165, 167, 161, 191, 189, 191, 177, 180, 180,
				177, 179, 162, 162, 162, 162, 162, 161, 163, 173,
				147, 145, 139, 185, 187, 239, 241, 237, 238, 227,
				130, 174, 167, 181, 160, 229, 231, 251, 244, 249,
				154, 182, 175, 182, 242, 238, 240, 253, 246, 148,
				187, 184, 90, 68, 70, 76, 64, 91, 95, 13,
				31, 3, 12, 1, 118, 85, 65, 86, 95, 85,
				76, 122, 81, 82, 76, 82, 92, 86, 94, 69,
				69, 23, 9, 21, 94, 121, 97, 104, 98, 70,
				98, 107, 109, 80, 116, 96, 114, 98, 36, 56,
				58, 55, 56, 93, 127, 102, 111, 81, 119, 117,
				100, 49, 43, 55, 56, 53, 47, 5, 12, 26,
				59, 27, 15, 77, 95, 67, 19, 13, 9, 19,
				23, 36, 14, 91, 20, 28, 31, 12, 8, 93,
				29, 29, 21, 81, 5, 27, 27, 1, 106, 34,
				59, 105, 60, 42, 61, 56, 43, 49, 37, 37,
				104, 20, 11, 3, 14, 12, 25, 11, 27, 3,
				17, 52, 49, 33, 63, 34, 57, 49, 32, 9,
				233, 217, 209, 217, 218, 192, 203, 223, 195, 211,
				200, 216, 235, 198, 199, 205, 211, 213, 221, 254,
				203, 214, 216, 238, 203, 192, 196, 212, 219, 243,
				198, 220, 252, 238, 203, 179, 207, 220, 223, 194,
				193, 202, 193, 213, 201, 213, 215, 165, 213, 221,
				184, 226, 201, 246, 242, 174, 160, 204, 220, 254,
				241, 254, 247, 244, 134, 175, 129, 154, 133, 193,
				168, 136, 148, 138, 131, 132, 175, 163, 217, 194,
				221, 134, 216, 174, 182, 186, 174, 184, 210, 178,
				131, 130, 153, 148, 183, 153, 171, 184, 187, 244,
				153, 166, 162, 254, 240, 156, 140, 174, 161, 174,
				167, 164, 182, 159, 177, 170, 181, 139, 179, 141,
				179, 161, 164, 184, 162, 190, 187, 187, 110, 78,
				94, 64, 77, 74, 101, 105, 99, 112, 115, 110,
				101, 110, 101, 113, 117, 105, 107, 25, 113, 121,
				28, 70, 101, 90, 94, 2, 4, 104, 112, 92,
				121, 96, 88, 104, 124, 123, 101, 121, 107, 108,
				110, 47, 66, 98, 114, 108, 121, 126, 81, 93,
				35, 56, 59, 96, 50, 68, 88, 84, 68, 82,
				52, 84, 25, 24, 7, 10, 45, 3, 13, 30,
				17, 94, 55, 8, 8, 84, 86, 58, 62, 18,
				11, 18, 58, 13, 21, 11, 23, 39, 31, 53,
				31, 4, 31, 37, 43, 57, 60, 32, 58, 38,
				35, 35, 17, 38, 50, 40, 39, 43, 10, 48,
				55, 57, 61, 43, 13, 26, 16, 24, 17, 7,
				112, 2, 51, 37, 61, 52, 198, 229, 221, 196,
				204, 202, 222, 129, 130, 234, 206, 197, 195, 223,
				132, 227, 232, 244, 245, 153, 233, 214, 210, 142,
				128, 236, 244, 216, 197, 220, 240, 199, 227, 253,
				237, 169, 217, 199, 201, 223, 199, 163, 201, 239,
				226, 226, 252, 165, 167, 187, 168, 202, 251, 235,
				232, 244, 252, 244, 176, 248, 248, 254, 224, 184,
				133, 133, 132, 144, 206, 159, 158, 130, 146, 134,
				146, 149, 143, 130, 151, 197, 147, 136, 216, 151,
				145, 139, 220, 142, 135, 131, 128, 158, 132, 131,
				145, 145, 234, 162, 166, 233, 189, 160, 185, 191,
				161, 166, 224, 166, 163, 169, 161, 183, 187, 175,
				177, 182, 176, 255, 177, 178, 182, 182, 254, 255,
				162, 186, 164, 135, 79, 72, 71, 91, 74, 105,
				69, 95, 81, 87, 114, 84, 72, 114, 80, 70,
				26, 6, 24, 21, 30, 115, 93, 78, 70, 96,
				85, 84, 88, 98, 64, 86, 42, 54, 40, 90,
				75, 67, 73, 78, 86, 35, 80, 115, 105, 100,
				97, 118, 105, 116, 106, 80, 122, 63, 90, 79,
				93, 94, 48, 70, 127, 121, 39, 39, 53, 59,
				26, 6, 13, 10, 31, 30, 13, 17, 48, 19,
				9, 4, 1, 22, 9, 20, 10, 48, 26, 44,
				57, 49, 55, 48, 36, 81, 37, 18, 6, 28,
				43, 39, 6, 60, 35, 45, 41, 63, 98, 5,
				18, 14, 11, 103, 19, 44, 52, 104, 106, 6,
				28, 62, 47, 56, 16, 60, 49, 35, 50, 4,
				17, 25, 239, 232, 252, 137, 251, 250, 229, 233,
				130, 229, 242, 238, 235, 135, 243, 204, 212, 136,
				138, 230, 253, 208, 209, 205, 199, 199, 213, 195,
				229, 206, 199, 193, 239, 230, 216, 251, 225, 235,
				249, 238, 246, 214, 213, 200, 194, 212, 193, 201,
				223, 216, 204, 185, 205, 250, 238, 244, 243, 255,
				222, 228, 251, 245, 241, 231, 202, 173, 186, 166,
				163, 207, 187, 132, 140, 208, 210, 190, 164, 174,
				171, 182
			};
			// Unmasks each byte in place by XORing it with its own index and with 0xAA. The cast
			// to byte keeps only the low 8 bits, so past index 255 the index wraps: at index 300
			// the mask is (300 mod 256 = 44) XOR 0xAA = 134. This rewrites the array itself, so it
			// must run exactly once.
			for (int i = 0; i < EncodedBytes.Length; i++)
			{
				EncodedBytes[i] = (byte)(EncodedBytes[i] ^ i ^ 0xAA);
			}
		}

		/// <summary>
		/// The first call decodes bytes 0 to 9 (offset 0, count 10) and caches them; later calls
		/// return the cached string without touching the bytes.
		/// </summary>
		public static string GetString0()
		{
			return CachedStrings[0] ?? DecodeString(0, 0, 10);
		}

		/// <summary>
		/// Bytes 10 to 29, starting right where GetString0's ten bytes end (0 + 10 = 10).
		/// </summary>
		public static string GetString1()
		{
			return CachedStrings[1] ?? DecodeString(1, 10, 20);
		}

		/// <summary>
		/// Bytes 30 to 36; 10 + 20 = 30 keeps the slices contiguous.
		/// </summary>
		public static string GetString2()
		{
			return CachedStrings[2] ?? DecodeString(2, 30, 7);
		}

		/// <summary>
		/// Bytes 37 to 46, directly after the previous seven.
		/// </summary>
		public static string GetString3()
		{
			return CachedStrings[3] ?? DecodeString(3, 37, 10);
		}

		/// <summary>
		/// Thirteen bytes from 47, ending at 59.
		/// </summary>
		public static string GetString4()
		{
			return CachedStrings[4] ?? DecodeString(4, 47, 13);
		}

		/// <summary>
		/// Thirteen bytes from 60 (47 + 13).
		/// </summary>
		public static string GetString5()
		{
			return CachedStrings[5] ?? DecodeString(5, 60, 13);
		}

		/// <summary>
		/// Twelve bytes from 73 (60 + 13).
		/// </summary>
		public static string GetString6()
		{
			return CachedStrings[6] ?? DecodeString(6, 73, 12);
		}

		/// <summary>
		/// Twelve bytes from 85.
		/// </summary>
		public static string GetString7()
		{
			return CachedStrings[7] ?? DecodeString(7, 85, 12);
		}

		/// <summary>
		/// Twelve bytes from 97.
		/// </summary>
		public static string GetString8()
		{
			return CachedStrings[8] ?? DecodeString(8, 97, 12);
		}

		/// <summary>
		/// Twelve bytes from 109, ending at 120.
		/// </summary>
		public static string GetString9()
		{
			return CachedStrings[9] ?? DecodeString(9, 109, 12);
		}

		/// <summary>
		/// A three-byte slice, 121 to 123.
		/// </summary>
		public static string GetString10()
		{
			return CachedStrings[10] ?? DecodeString(10, 121, 3);
		}

		/// <summary>
		/// Four bytes from 124, ending at 127.
		/// </summary>
		public static string GetString11()
		{
			return CachedStrings[11] ?? DecodeString(11, 124, 4);
		}

		/// <summary>
		/// Seven bytes from 128.
		/// </summary>
		public static string GetString12()
		{
			return CachedStrings[12] ?? DecodeString(12, 128, 7);
		}

		/// <summary>
		/// Seven bytes from 135.
		/// </summary>
		public static string GetString13()
		{
			return CachedStrings[13] ?? DecodeString(13, 135, 7);
		}

		/// <summary>
		/// Nine bytes from 142, ending at 150.
		/// </summary>
		public static string GetString14()
		{
			return CachedStrings[14] ?? DecodeString(14, 142, 9);
		}

		/// <summary>
		/// Thirty-two bytes from 151, ending at 182.
		/// </summary>
		public static string GetString15()
		{
			return CachedStrings[15] ?? DecodeString(15, 151, 32);
		}

		/// <summary>
		/// Ten bytes from 183 (151 + 32).
		/// </summary>
		public static string GetString16()
		{
			return CachedStrings[16] ?? DecodeString(16, 183, 10);
		}

		/// <summary>
		/// Seven bytes from 193.
		/// </summary>
		public static string GetString17()
		{
			return CachedStrings[17] ?? DecodeString(17, 193, 7);
		}

		/// <summary>
		/// Five bytes from 200, ending at 204.
		/// </summary>
		public static string GetString18()
		{
			return CachedStrings[18] ?? DecodeString(18, 200, 5);
		}

		/// <summary>
		/// A one-byte slice, byte 205 only, so the result is a single character.
		/// </summary>
		public static string GetString19()
		{
			return CachedStrings[19] ?? DecodeString(19, 205, 1);
		}

		/// <summary>
		/// Seven bytes from 206, right after the one-byte slice.
		/// </summary>
		public static string GetString20()
		{
			return CachedStrings[20] ?? DecodeString(20, 206, 7);
		}

		/// <summary>
		/// Nine bytes from 213.
		/// </summary>
		public static string GetString21()
		{
			return CachedStrings[21] ?? DecodeString(21, 213, 9);
		}

		/// <summary>
		/// Eighteen bytes from 222, ending at 239.
		/// </summary>
		public static string GetString22()
		{
			return CachedStrings[22] ?? DecodeString(22, 222, 18);
		}

		/// <summary>
		/// Sixteen bytes from 240; this slice spans indexes 240 to 255, the last ones before the
		/// unmask index wraps.
		/// </summary>
		public static string GetString23()
		{
			return CachedStrings[23] ?? DecodeString(23, 240, 16);
		}

		/// <summary>
		/// Eleven bytes from 256, the first index where the mask's index part wraps back to 0.
		/// </summary>
		public static string GetString24()
		{
			return CachedStrings[24] ?? DecodeString(24, 256, 11);
		}

		/// <summary>
		/// Nine bytes from 267.
		/// </summary>
		public static string GetString25()
		{
			return CachedStrings[25] ?? DecodeString(25, 267, 9);
		}

		/// <summary>
		/// Five bytes from 276.
		/// </summary>
		public static string GetString26()
		{
			return CachedStrings[26] ?? DecodeString(26, 276, 5);
		}

		/// <summary>
		/// Ten bytes from 281, ending at 290.
		/// </summary>
		public static string GetString27()
		{
			return CachedStrings[27] ?? DecodeString(27, 281, 10);
		}

		/// <summary>
		/// Fourteen bytes from 291.
		/// </summary>
		public static string GetString28()
		{
			return CachedStrings[28] ?? DecodeString(28, 291, 14);
		}

		/// <summary>
		/// Three bytes from 305.
		/// </summary>
		public static string GetString29()
		{
			return CachedStrings[29] ?? DecodeString(29, 305, 3);
		}

		/// <summary>
		/// Twelve bytes from 308.
		/// </summary>
		public static string GetString30()
		{
			return CachedStrings[30] ?? DecodeString(30, 308, 12);
		}

		/// <summary>
		/// Thirteen bytes from 320, ending at 332.
		/// </summary>
		public static string GetString31()
		{
			return CachedStrings[31] ?? DecodeString(31, 320, 13);
		}

		/// <summary>
		/// Twelve bytes from 333.
		/// </summary>
		public static string GetString32()
		{
			return CachedStrings[32] ?? DecodeString(32, 333, 12);
		}

		/// <summary>
		/// Twelve bytes from 345.
		/// </summary>
		public static string GetString33()
		{
			return CachedStrings[33] ?? DecodeString(33, 345, 12);
		}

		/// <summary>
		/// Thirteen bytes from 357.
		/// </summary>
		public static string GetString34()
		{
			return CachedStrings[34] ?? DecodeString(34, 357, 13);
		}

		/// <summary>
		/// Seventeen bytes from 370, ending at 386.
		/// </summary>
		public static string GetString35()
		{
			return CachedStrings[35] ?? DecodeString(35, 370, 17);
		}

		/// <summary>
		/// Twelve bytes from 387.
		/// </summary>
		public static string GetString36()
		{
			return CachedStrings[36] ?? DecodeString(36, 387, 12);
		}

		/// <summary>
		/// Eight bytes from 399.
		/// </summary>
		public static string GetString37()
		{
			return CachedStrings[37] ?? DecodeString(37, 399, 8);
		}

		/// <summary>
		/// Seven bytes from 407.
		/// </summary>
		public static string GetString38()
		{
			return CachedStrings[38] ?? DecodeString(38, 407, 7);
		}

		/// <summary>
		/// Seven bytes from 414.
		/// </summary>
		public static string GetString39()
		{
			return CachedStrings[39] ?? DecodeString(39, 414, 7);
		}

		/// <summary>
		/// Seven bytes from 421.
		/// </summary>
		public static string GetString40()
		{
			return CachedStrings[40] ?? DecodeString(40, 421, 7);
		}

		/// <summary>
		/// Three bytes from 428.
		/// </summary>
		public static string GetString41()
		{
			return CachedStrings[41] ?? DecodeString(41, 428, 3);
		}

		/// <summary>
		/// Nine bytes from 431, ending at 439.
		/// </summary>
		public static string GetString42()
		{
			return CachedStrings[42] ?? DecodeString(42, 431, 9);
		}

		/// <summary>
		/// A two-byte slice, 440 and 441.
		/// </summary>
		public static string GetString43()
		{
			return CachedStrings[43] ?? DecodeString(43, 440, 2);
		}

		/// <summary>
		/// Eight bytes from 442.
		/// </summary>
		public static string GetString44()
		{
			return CachedStrings[44] ?? DecodeString(44, 442, 8);
		}

		/// <summary>
		/// Eight bytes from 450.
		/// </summary>
		public static string GetString45()
		{
			return CachedStrings[45] ?? DecodeString(45, 450, 8);
		}

		/// <summary>
		/// Seven bytes from 458.
		/// </summary>
		public static string GetString46()
		{
			return CachedStrings[46] ?? DecodeString(46, 458, 7);
		}

		/// <summary>
		/// Seven bytes from 465.
		/// </summary>
		public static string GetString47()
		{
			return CachedStrings[47] ?? DecodeString(47, 465, 7);
		}

		/// <summary>
		/// Seven bytes from 472.
		/// </summary>
		public static string GetString48()
		{
			return CachedStrings[48] ?? DecodeString(48, 472, 7);
		}

		/// <summary>
		/// Seven bytes from 479.
		/// </summary>
		public static string GetString49()
		{
			return CachedStrings[49] ?? DecodeString(49, 479, 7);
		}

		/// <summary>
		/// Eight bytes from 486, ending at 493.
		/// </summary>
		public static string GetString50()
		{
			return CachedStrings[50] ?? DecodeString(50, 486, 8);
		}

		/// <summary>
		/// Six bytes from 494.
		/// </summary>
		public static string GetString51()
		{
			return CachedStrings[51] ?? DecodeString(51, 494, 6);
		}

		/// <summary>
		/// Twelve bytes from 500, ending at 511.
		/// </summary>
		public static string GetString52()
		{
			return CachedStrings[52] ?? DecodeString(52, 500, 12);
		}

		/// <summary>
		/// Five bytes from 512, where the index part of the mask wraps a second time.
		/// </summary>
		public static string GetString53()
		{
			return CachedStrings[53] ?? DecodeString(53, 512, 5);
		}

		/// <summary>
		/// Seven bytes from 517.
		/// </summary>
		public static string GetString54()
		{
			return CachedStrings[54] ?? DecodeString(54, 517, 7);
		}

		/// <summary>
		/// Seven bytes from 524.
		/// </summary>
		public static string GetString55()
		{
			return CachedStrings[55] ?? DecodeString(55, 524, 7);
		}

		/// <summary>
		/// Fifty-eight bytes from 531, ending at 588.
		/// </summary>
		public static string GetString56()
		{
			return CachedStrings[56] ?? DecodeString(56, 531, 58);
		}

		/// <summary>
		/// Seventy-four bytes from 589, ending at 662; the longest slice in the table.
		/// </summary>
		public static string GetString57()
		{
			return CachedStrings[57] ?? DecodeString(57, 589, 74);
		}

		/// <summary>
		/// Forty-four bytes from 663.
		/// </summary>
		public static string GetString58()
		{
			return CachedStrings[58] ?? DecodeString(58, 663, 44);
		}

		/// <summary>
		/// Thirteen bytes from 707.
		/// </summary>
		public static string GetString59()
		{
			return CachedStrings[59] ?? DecodeString(59, 707, 13);
		}

		/// <summary>
		/// Seven bytes from 720.
		/// </summary>
		public static string GetString60()
		{
			return CachedStrings[60] ?? DecodeString(60, 720, 7);
		}

		/// <summary>
		/// Eighteen bytes from 727.
		/// </summary>
		public static string GetString61()
		{
			return CachedStrings[61] ?? DecodeString(61, 727, 18);
		}

		/// <summary>
		/// Seventeen bytes from 745.
		/// </summary>
		public static string GetString62()
		{
			return CachedStrings[62] ?? DecodeString(62, 745, 17);
		}

		/// <summary>
		/// Nineteen bytes from 762, ending at 780.
		/// </summary>
		public static string GetString63()
		{
			return CachedStrings[63] ?? DecodeString(63, 762, 19);
		}

		/// <summary>
		/// Fourteen bytes from 781.
		/// </summary>
		public static string GetString64()
		{
			return CachedStrings[64] ?? DecodeString(64, 781, 14);
		}

		/// <summary>
		/// Nineteen bytes from 795.
		/// </summary>
		public static string GetString65()
		{
			return CachedStrings[65] ?? DecodeString(65, 795, 19);
		}

		/// <summary>
		/// Seventeen bytes from 814.
		/// </summary>
		public static string GetString66()
		{
			return CachedStrings[66] ?? DecodeString(66, 814, 17);
		}

		/// <summary>
		/// Twenty-four bytes from 831, ending at 854.
		/// </summary>
		public static string GetString67()
		{
			return CachedStrings[67] ?? DecodeString(67, 831, 24);
		}

		/// <summary>
		/// Thirteen bytes from 855.
		/// </summary>
		public static string GetString68()
		{
			return CachedStrings[68] ?? DecodeString(68, 855, 13);
		}

		/// <summary>
		/// Twelve bytes from 868.
		/// </summary>
		public static string GetString69()
		{
			return CachedStrings[69] ?? DecodeString(69, 868, 12);
		}

		/// <summary>
		/// Eight bytes from 880.
		/// </summary>
		public static string GetString70()
		{
			return CachedStrings[70] ?? DecodeString(70, 880, 8);
		}

		/// <summary>
		/// Twelve bytes from 888.
		/// </summary>
		public static string GetString71()
		{
			return CachedStrings[71] ?? DecodeString(71, 888, 12);
		}

		/// <summary>
		/// Twelve bytes from 900.
		/// </summary>
		public static string GetString72()
		{
			return CachedStrings[72] ?? DecodeString(72, 900, 12);
		}

		/// <summary>
		/// Fourteen bytes from 912, ending at 925.
		/// </summary>
		public static string GetString73()
		{
			return CachedStrings[73] ?? DecodeString(73, 912, 14);
		}

		/// <summary>
		/// Three bytes from 926.
		/// </summary>
		public static string GetString74()
		{
			return CachedStrings[74] ?? DecodeString(74, 926, 3);
		}

		/// <summary>
		/// Five bytes from 929.
		/// </summary>
		public static string GetString75()
		{
			return CachedStrings[75] ?? DecodeString(75, 929, 5);
		}

		/// <summary>
		/// Four bytes from 934.
		/// </summary>
		public static string GetString76()
		{
			return CachedStrings[76] ?? DecodeString(76, 934, 4);
		}

		/// <summary>
		/// Four bytes from 938.
		/// </summary>
		public static string GetString77()
		{
			return CachedStrings[77] ?? DecodeString(77, 938, 4);
		}

		/// <summary>
		/// Eleven bytes from 942.
		/// </summary>
		public static string GetString78()
		{
			return CachedStrings[78] ?? DecodeString(78, 942, 11);
		}

		/// <summary>
		/// Eight bytes from 953.
		/// </summary>
		public static string GetString79()
		{
			return CachedStrings[79] ?? DecodeString(79, 953, 8);
		}

		/// <summary>
		/// Ten bytes from 961, ending at 970.
		/// </summary>
		public static string GetString80()
		{
			return CachedStrings[80] ?? DecodeString(80, 961, 10);
		}

		/// <summary>
		/// Twenty-seven bytes from 971.
		/// </summary>
		public static string GetString81()
		{
			return CachedStrings[81] ?? DecodeString(81, 971, 27);
		}

		/// <summary>
		/// Twelve bytes from 998.
		/// </summary>
		public static string GetString82()
		{
			return CachedStrings[82] ?? DecodeString(82, 998, 12);
		}

		/// <summary>
		/// Thirty-one bytes from 1010, ending at 1040.
		/// </summary>
		public static string GetString83()
		{
			return CachedStrings[83] ?? DecodeString(83, 1010, 31);
		}

		/// <summary>
		/// Twenty-one bytes from 1041.
		/// </summary>
		public static string GetString84()
		{
			return CachedStrings[84] ?? DecodeString(84, 1041, 21);
		}

		/// <summary>
		/// Five bytes from 1062.
		/// </summary>
		public static string GetString85()
		{
			return CachedStrings[85] ?? DecodeString(85, 1062, 5);
		}

		/// <summary>
		/// A one-byte slice, byte 1067 only, so the result is a single character.
		/// </summary>
		public static string GetString86()
		{
			return CachedStrings[86] ?? DecodeString(86, 1067, 1);
		}

		/// <summary>
		/// Twenty-one bytes from 1068, ending at 1088.
		/// </summary>
		public static string GetString87()
		{
			return CachedStrings[87] ?? DecodeString(87, 1068, 21);
		}

		/// <summary>
		/// A one-byte slice, byte 1089 only, so the result is a single character.
		/// </summary>
		public static string GetString88()
		{
			return CachedStrings[88] ?? DecodeString(88, 1089, 1);
		}

		/// <summary>
		/// Thirty-two bytes from 1090, ending at 1121.
		/// </summary>
		public static string GetString89()
		{
			return CachedStrings[89] ?? DecodeString(89, 1090, 32);
		}

		/// <summary>
		/// Six bytes from 1122.
		/// </summary>
		public static string GetString90()
		{
			return CachedStrings[90] ?? DecodeString(90, 1122, 6);
		}

		/// <summary>
		/// Ten bytes from 1128.
		/// </summary>
		public static string GetString91()
		{
			return CachedStrings[91] ?? DecodeString(91, 1128, 10);
		}

		/// <summary>
		/// Nine bytes from 1138.
		/// </summary>
		public static string GetString92()
		{
			return CachedStrings[92] ?? DecodeString(92, 1138, 9);
		}

		/// <summary>
		/// Fifteen bytes from 1147.
		/// </summary>
		public static string GetString93()
		{
			return CachedStrings[93] ?? DecodeString(93, 1147, 15);
		}

		/// <summary>
		/// Twenty-two bytes from 1162, ending at 1183.
		/// </summary>
		public static string GetString94()
		{
			return CachedStrings[94] ?? DecodeString(94, 1162, 22);
		}

		/// <summary>
		/// Nine bytes from 1184.
		/// </summary>
		public static string GetString95()
		{
			return CachedStrings[95] ?? DecodeString(95, 1184, 9);
		}

		/// <summary>
		/// Eight bytes from 1193.
		/// </summary>
		public static string GetString96()
		{
			return CachedStrings[96] ?? DecodeString(96, 1193, 8);
		}

		/// <summary>
		/// Thirteen bytes from 1201.
		/// </summary>
		public static string GetString97()
		{
			return CachedStrings[97] ?? DecodeString(97, 1201, 13);
		}

		/// <summary>
		/// Twelve bytes from 1214.
		/// </summary>
		public static string GetString98()
		{
			return CachedStrings[98] ?? DecodeString(98, 1214, 12);
		}

		/// <summary>
		/// Five bytes from 1226.
		/// </summary>
		public static string GetString99()
		{
			return CachedStrings[99] ?? DecodeString(99, 1226, 5);
		}

		/// <summary>
		/// Thirty bytes from 1231, ending at 1260.
		/// </summary>
		public static string GetString100()
		{
			return CachedStrings[100] ?? DecodeString(100, 1231, 30);
		}

		/// <summary>
		/// Thirty-one bytes from 1261.
		/// </summary>
		public static string GetString101()
		{
			return CachedStrings[101] ?? DecodeString(101, 1261, 31);
		}

		/// <summary>
		/// Eleven bytes from 1292.
		/// </summary>
		public static string GetString102()
		{
			return CachedStrings[102] ?? DecodeString(102, 1292, 11);
		}

		/// <summary>
		/// Eleven bytes from 1303.
		/// </summary>
		public static string GetString103()
		{
			return CachedStrings[103] ?? DecodeString(103, 1303, 11);
		}

		/// <summary>
		/// A two-byte slice, 1314 and 1315.
		/// </summary>
		public static string GetString104()
		{
			return CachedStrings[104] ?? DecodeString(104, 1314, 2);
		}

		/// <summary>
		/// Forty-four bytes from 1316, ending at 1359.
		/// </summary>
		public static string GetString105()
		{
			return CachedStrings[105] ?? DecodeString(105, 1316, 44);
		}

		/// <summary>
		/// Forty-eight bytes from 1360.
		/// </summary>
		public static string GetString106()
		{
			return CachedStrings[106] ?? DecodeString(106, 1360, 48);
		}

		/// <summary>
		/// Eight bytes from 1408.
		/// </summary>
		public static string GetString107()
		{
			return CachedStrings[107] ?? DecodeString(107, 1408, 8);
		}

		/// <summary>
		/// Forty-six bytes from 1416.
		/// </summary>
		public static string GetString108()
		{
			return CachedStrings[108] ?? DecodeString(108, 1416, 46);
		}

		/// <summary>
		/// Fifty bytes from 1462, ending at 1511.
		/// </summary>
		public static string GetString109()
		{
			return CachedStrings[109] ?? DecodeString(109, 1462, 50);
		}

		/// <summary>
		/// Twelve bytes from 1512.
		/// </summary>
		public static string GetString110()
		{
			return CachedStrings[110] ?? DecodeString(110, 1512, 12);
		}

		/// <summary>
		/// Sixty-three bytes from 1524, ending at 1586.
		/// </summary>
		public static string GetString111()
		{
			return CachedStrings[111] ?? DecodeString(111, 1524, 63);
		}

		/// <summary>
		/// Seventy-two bytes from 1587, the second longest slice after GetString57's 74.
		/// </summary>
		public static string GetString112()
		{
			return CachedStrings[112] ?? DecodeString(112, 1587, 72);
		}

		/// <summary>
		/// Four bytes from 1659.
		/// </summary>
		public static string GetString113()
		{
			return CachedStrings[113] ?? DecodeString(113, 1659, 4);
		}

		/// <summary>
		/// Six bytes from 1663.
		/// </summary>
		public static string GetString114()
		{
			return CachedStrings[114] ?? DecodeString(114, 1663, 6);
		}

		/// <summary>
		/// Fourteen bytes from 1669.
		/// </summary>
		public static string GetString115()
		{
			return CachedStrings[115] ?? DecodeString(115, 1669, 14);
		}

		/// <summary>
		/// Sixteen bytes from 1683.
		/// </summary>
		public static string GetString116()
		{
			return CachedStrings[116] ?? DecodeString(116, 1683, 16);
		}

		/// <summary>
		/// Thirty-nine bytes from 1699, ending at 1737.
		/// </summary>
		public static string GetString117()
		{
			return CachedStrings[117] ?? DecodeString(117, 1699, 39);
		}

		/// <summary>
		/// Eleven bytes from 1738.
		/// </summary>
		public static string GetString118()
		{
			return CachedStrings[118] ?? DecodeString(118, 1738, 11);
		}

		/// <summary>
		/// Forty bytes from 1749.
		/// </summary>
		public static string GetString119()
		{
			return CachedStrings[119] ?? DecodeString(119, 1749, 40);
		}

		/// <summary>
		/// Forty-four bytes from 1789, ending at 1832.
		/// </summary>
		public static string GetString120()
		{
			return CachedStrings[120] ?? DecodeString(120, 1789, 44);
		}

		/// <summary>
		/// Four bytes from 1833.
		/// </summary>
		public static string GetString121()
		{
			return CachedStrings[121] ?? DecodeString(121, 1833, 4);
		}

		/// <summary>
		/// The last slice, bytes 1837 to 1871; its end at 1837 + 35 = 1872 is the furthest any
		/// getter reads.
		/// </summary>
		public static string GetString122()
		{
			return CachedStrings[122] ?? DecodeString(122, 1837, 35);
		}
	}
}
