/*
 * The five tangram piece shapes that pieces and targets are matched by.
 */
namespace Puzzle
{
  public enum TangramType
  {
    LargeTriangle,
    SmallTriangle,
    MediumTriangle,
    Parallelogram,
    Square,
  }
}
