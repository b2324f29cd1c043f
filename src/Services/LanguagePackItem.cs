/*
 * Holds one language option and builds its display label from flag and native name.
 */
namespace LordeVio.Services;

public sealed record LanguagePackItem(string Code, string Name, string NativeName, string Flag)
{
    /// <summary>
    /// A blank or whitespace flag shows only the native name, without leading spaces.
    /// </summary>
    public string DisplayLabel => string.IsNullOrWhiteSpace(Flag)
        ? NativeName
        : $"{Flag}  {NativeName}";
}
