/*
 * Contract for an object whose single string label can be read and replaced.
 */
namespace App.Serialization;

public interface ILabelHolder
{
	string GetLabel();

	void SetLabel(string label);
}
