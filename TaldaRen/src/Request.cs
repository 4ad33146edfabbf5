/*
 * HttpProxy.Post accepts only subclasses of this empty base as request bodies.
 */
namespace TaldaRen
{
    public abstract class Request { protected Request() { } }
}
