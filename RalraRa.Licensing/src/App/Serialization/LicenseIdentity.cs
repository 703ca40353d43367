using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace App.Serialization;

/// <summary>
/// The machine ids a licence is bound to, or the one id of this machine. An id is 32 hex digits in
/// four groups of eight (upper case), a hash of the operating system's machine id, so it stays the
/// same when the computer is renamed.
/// </summary>
public sealed partial class LicenseIdentity
{
	private static readonly Lazy<LicenseIdentity> current = new(() => new LicenseIdentity([Hash(MachineSource())]));

	private readonly string[] ids;

	private LicenseIdentity(string[] ids)
	{
		this.ids = ids;
	}

	/// <summary>This machine.</summary>
	public static LicenseIdentity Current => current.Value;

	/// <summary>
	/// Reads the payload's machine list. Case and surrounding spaces do not matter; a missing or
	/// empty list, or any entry that is not an id, throws FormatException.
	/// </summary>
	public static LicenseIdentity Parse(IReadOnlyList<string> machines)
	{
		if (machines is null || machines.Count == 0)
		{
			throw new FormatException();
		}
		string[] ids = machines.Select(m => m?.Trim().ToUpperInvariant() ?? string.Empty).ToArray();
		if (!ids.All(IdPattern().IsMatch))
		{
			throw new FormatException();
		}
		return new LicenseIdentity(ids);
	}

	/// <summary>True when one of this identity's ids is among the licensed ones.</summary>
	public bool Matches(LicenseIdentity licensed)
	{
		ArgumentNullException.ThrowIfNull(licensed);
		return ids.Any(licensed.ids.Contains);
	}

	public override string ToString() => string.Join(", ", ids);

	[GeneratedRegex("^[0-9A-F]{8}(-[0-9A-F]{8}){3}$")]
	private static partial Regex IdPattern();

	private static string Hash(string source)
	{
		string hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(source)), 0, 16);
		return string.Join("-", Enumerable.Range(0, 4).Select(i => hex.Substring(i * 8, 8)));
	}

	/// <summary>
	/// Windows: the MachineGuid the system sets at install; Linux: /etc/machine-id; else, or when
	/// neither can be read, the computer name.
	/// </summary>
	private static string MachineSource()
	{
		try
		{
			if (OperatingSystem.IsWindows())
			{
				using var key = Microsoft.Win32.RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64)
					.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
				if (key?.GetValue("MachineGuid") is string guid && guid.Length > 0)
				{
					return guid;
				}
			}
			else if (File.Exists("/etc/machine-id"))
			{
				string id = File.ReadAllText("/etc/machine-id").Trim();
				if (id.Length > 0)
				{
					return id;
				}
			}
		}
		catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException)
		{
			// Falls through to the computer name.
		}
		return Environment.MachineName;
	}
}
