/*
 * A media kind identified by an integer Code.
 */
namespace PelriVel
{
    public interface IMediaKind
    {
        int Code { get; }
    }
}
