// Stand-in for the maker's licensing library, which can't be had: StringDecoder.cs imports it, calls nothing.
namespace SeriousBit.Licensing
{
}
