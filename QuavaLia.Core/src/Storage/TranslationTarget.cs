/*
 * The eight languages a translation can be produced in.
 */
namespace QuavaLia.Core.Storage;

public enum TranslationTarget
{
    English,
    SimplifiedChinese,
    TraditionalChinese,
    Japanese,
    Korean,
    Spanish,
    French,
    German
}
