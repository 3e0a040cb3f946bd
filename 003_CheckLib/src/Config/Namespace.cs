// A namespace that Checker.UI names in its usings; nothing is missing from it.
namespace CheckLib.Config { }
