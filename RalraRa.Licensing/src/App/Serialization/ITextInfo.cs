/*
 * Read-only contract that exposes four display strings: title, subtitle, header and footer.
 */
namespace App.Serialization;

public interface ITextInfo
{
	string Title { get; }

	string Subtitle { get; }

	string Header { get; }

	string Footer { get; }
}
