/*
 * Shared contracts for this namespace: an interface that exposes a timestamp, four enums of
 * numbered options, and a codec interface that pairs Encode with Decode over byte arrays.
 */
using System;

namespace App.Serialization
{
	public interface ITimestamped
	{
		DateTime Timestamp { get; }
	}

	public enum ResultKind
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
	}

	public enum StatusCode
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
		Option4 = 4,
	}

	public enum PriorityLevel
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
	}

	public enum ItemKind
	{
		Option0 = 0,
		Option1 = 1,
		Option2 = 2,
		Option3 = 3,
	}

	public interface ICodec
	{
		byte[] Encode(byte[] data);

		byte[] Decode(byte[] data);
	}
}
