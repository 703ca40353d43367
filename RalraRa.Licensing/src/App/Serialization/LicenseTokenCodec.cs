using System;
using System.Buffers.Text;
using System.Text.Json;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Crypto.Signers;

namespace App.Serialization;

/// <summary>
/// Reads a licence token: the payload JSON and its Ed25519 signature, each base64url-encoded and
/// joined by a dot. Whitespace anywhere in the text (a wrapped paste, a trailing newline) is ignored.
/// </summary>
public static class LicenseTokenCodec
{
	/// <summary>
	/// Option1 for text that is not a token or whose payload cannot be read, Option2 when the
	/// signature does not match the payload under the given key, else Option0 with the payload.
	/// The signature is checked before the payload is parsed.
	/// </summary>
	public static LicenseResult ParseToken(string text, byte[] publicKey)
	{
		ArgumentNullException.ThrowIfNull(publicKey);
		var verifier = new Ed25519Signer();
		verifier.Init(false, new Ed25519PublicKeyParameters(publicKey, 0));

		string[] parts = string.Concat((text ?? string.Empty).Where(c => !char.IsWhiteSpace(c))).Split('.');
		byte[] payloadBytes, signature;
		try
		{
			if (parts.Length != 2)
			{
				return LicenseResult.Create(ResultKind.Option1);
			}
			payloadBytes = Base64Url.DecodeFromChars(parts[0]);
			signature = Base64Url.DecodeFromChars(parts[1]);
		}
		catch (FormatException)
		{
			return LicenseResult.Create(ResultKind.Option1);
		}
		if (payloadBytes.Length == 0)
		{
			return LicenseResult.Create(ResultKind.Option1);
		}

		verifier.BlockUpdate(payloadBytes, 0, payloadBytes.Length);
		if (!verifier.VerifySignature(signature))
		{
			return LicenseResult.Create(ResultKind.Option2);
		}

		LicensePayload? payload;
		try
		{
			payload = JsonSerializer.Deserialize(payloadBytes, AppJsonContext.Default.LicensePayload);
		}
		catch (JsonException)
		{
			return LicenseResult.Create(ResultKind.Option1);
		}
		return payload is null ? LicenseResult.Create(ResultKind.Option1) : LicenseResult.Accepted(payload);
	}
}
