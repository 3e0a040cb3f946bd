// A namespace that AppModel names in its usings; nothing is missing from it.
namespace Checker.UI.Log { }
