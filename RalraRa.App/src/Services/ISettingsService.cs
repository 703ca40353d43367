/*
 * Exposes the current application settings object and a call to save them.
 */
namespace RalraRa.App.Services
{
    public interface ISettingsService
{
    AppSettings Current { get; }
    void Save();
}
}
