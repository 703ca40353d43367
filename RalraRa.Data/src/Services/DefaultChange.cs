using RalraRa.Core.Catalog;

namespace RalraRa.Data.Services;

/// <summary>
/// Смена кода профиля по умолчанию для роли в системе: прежний и новый код.
/// </summary>
public sealed record DefaultChange(string SystemCode, ProfileRole Role, string OldCode, string NewCode);
