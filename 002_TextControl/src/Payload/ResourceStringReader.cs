// Stand-in for the hidden-string reader: the code's own strings are not decoded here. Each index
// gives an opaque token made from the index alone; views that are searched by these names use the
// same tokens.
namespace Payload.Decoding
{
    public static class ResourceStringReader
    {
        public static string ReadResourceString(int index) => $"s{index}";
    }
}
