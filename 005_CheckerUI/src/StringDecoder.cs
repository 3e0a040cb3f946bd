// Stand-in for the hidden-string decoder: it decodes nothing and returns an opaque token made
// from the index alone.
namespace StringDecoding
{
    public static class StringDecoder
    {
        public static string Decode(int index) => "s" + index;
    }
}
