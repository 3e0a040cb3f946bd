/*
 * Shows generated text either as rendered HTML in a browser control or as plain text in a textbox.
 * Markdown, or text starting with "<html>", is converted through the Markdig pipeline. When the
 * model's current index changes, the selected entry is shown again. Button actions read back what
 * is displayed, add edited content as a new entry, and raise an event with the action, content and
 * HTML flag.
 */
using System.ComponentModel;
using Markdig;
using Markdown.ColorCode;
using Avalonia.Controls;
using Checker.Lib;

namespace Checker.UI;

public partial class ControlGenerateText : UserControl {
  public event GenerateTextActionHandler? GenerateTextActionEvent;

  private readonly ControlGenerateTextModel _model;
  public ControlGenerateTextModel Model { get { return _model; } }

  private MarkdownPipeline markdownPipeline;

  public ControlGenerateText() {
    _model = new ControlGenerateTextModel();
    markdownPipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().UseColorCode().Build();

    InitializeComponent();
    // Subscribed after InitializeComponent so the handler can reach the browser and textbox.
    Model.PropertyChanged += Model_PropertyChanged;
  }

  public void ShowGeneratedText(string text) {
    Model.CurrentGeneratedText = text;
    // Empty text still updates CurrentGeneratedText but leaves the display and IsHtml unchanged.
    if (string.IsNullOrEmpty(text)) return;
    if (UtilLib.IsMarkDown(text) || text.StartsWith("<html>")) {
      var formatHtml = Markdig.Markdown.ToHtml(text, markdownPipeline);
      browser.SetHtml(formatHtml);
      Model.IsHtml = true;
    } else {
      textbox.Text = (text);
      Model.IsHtml = false;
    }
  }

  public void AddGeneratedText(string text) { Model.AddGeneratedText(text); }

  public async void ButtonAction(GenerateTextAction action) {
    var code = Model.IsHtml ? await browser.GetSourceCodeAsync() ?? "" : textbox?.Text ?? "";
    // In HTML mode, Copy also copies the browser's content before the event is raised.
    if (Model.IsHtml && action == GenerateTextAction.Copy) browser.CopyAll();
    if (!string.IsNullOrEmpty(code)) {
      if (action == GenerateTextAction.Open || action == GenerateTextAction.Execute || action == GenerateTextAction.Copy) {
        // A new entry is added only when the content differs from the last shown text, so unedited
        // text is not duplicated.
        if (code != Model.CurrentGeneratedText) AddGeneratedText(code);
      }
    }
    GenerateTextActionEvent?.Invoke(action, code, Model.IsHtml);
  }

  private void Model_PropertyChanged(object? sender, PropertyChangedEventArgs e) {
    if (e.PropertyName == nameof(Model.CurrentIndex)) {
      var text = Model.GeneratedTexts[Model.CurrentIndex];
      ShowGeneratedText(text);
    }
  }
}
