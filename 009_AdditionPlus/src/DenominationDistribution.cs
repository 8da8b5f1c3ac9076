/*
 * Defines a two-value choice between All and Subset for other code to use.
 */
namespace AdditionPlus
{
    public enum DenominationDistribution { All, Subset };
}
