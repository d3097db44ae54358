/*
 * Enumerates three intersection outcomes: none, partial intersection, or full containment.
 */
namespace XNBase.Base
{
    public enum Intersect
    {
        None,
        Intersection,
        Contained
    }
} // namespace XNBase.Base
