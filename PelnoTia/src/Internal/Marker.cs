/*
 * Declares an int-backed enum whose two members are 0 and 1.
 */
namespace Internal
{
  enum Marker:int
  {
    First=0,
    Second=1
  }
}
