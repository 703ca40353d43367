/*
 * Contract for reading a byte payload and trying to replace it, reporting success as a bool.
 */
namespace App.Serialization;

public interface IPayloadStore
{
	byte[] GetPayload();

	bool TrySetPayload(byte[] payload);
}
