// Namespaces that usings name; they hold no types of their own.
namespace Writer.UI.ViewModels { }
namespace Writer.UI.Core.Json { }
