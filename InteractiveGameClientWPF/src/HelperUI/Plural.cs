/*
 * Six plural categories, from Zero to Other, numbered 0 to 5.
 */
namespace InteractiveGameClientWPF.HelperUI
{
    public enum Plural
    {
        Zero,
        One,
        Two,
        Few,
        Many,
        Other
    }
}
