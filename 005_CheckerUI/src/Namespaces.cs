// Namespaces that the files name in their usings; nothing is missing from them.
namespace Checker.Lib.Extension { }
namespace CheckLib.Config { }
