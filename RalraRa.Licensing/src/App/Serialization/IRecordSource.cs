/*
 * Contract for a named source that reports a status and flags, looks up results by value and
 * raises Changed.
 */
using System;

namespace App.Serialization;

public interface IRecordSource
{
	StatusCode GetStatus();

	bool IsReady();

	bool IsEnabled();

	bool IsVisible();

	string Name { get; }

	LicenseResult Find(string value);

	event EventHandler Changed;
}
