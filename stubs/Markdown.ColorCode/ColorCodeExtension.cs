// Stand-in for the Markdown.ColorCode package: Markdig's UseColorCode(), which colours fenced code
// blocks of a known language through ColorCode.HTML; other code blocks render as Markdig renders them.
using ColorCode;
using Markdig;
using Markdig.Renderers;
using Markdig.Renderers.Html;
using Markdig.Syntax;

namespace Markdown.ColorCode
{
    public static class MarkdownPipelineBuilderExtensions
    {
        /// <summary>
        /// Takes no options here, whereas the package's UseColorCode also accepts a formatter type,
        /// a style dictionary, extra languages and a default language id.
        /// </summary>
        public static MarkdownPipelineBuilder UseColorCode(this MarkdownPipelineBuilder pipeline)
        {
            pipeline.Extensions.AddIfNotAlready<ColorCodeExtension>();
            return pipeline;
        }
    }

    public class ColorCodeExtension : IMarkdownExtension
    {
        public void Setup(MarkdownPipelineBuilder pipeline) { }

        public void Setup(MarkdownPipeline pipeline, IMarkdownRenderer renderer)
        {
            if (renderer is not HtmlRenderer html)
                return;
            var original = html.ObjectRenderers.FindExact<CodeBlockRenderer>();
            if (original != null)
                html.ObjectRenderers.Replace<CodeBlockRenderer>(new ColorCodeBlockRenderer(original));
        }
    }

    public class ColorCodeBlockRenderer : HtmlObjectRenderer<CodeBlock>
    {
        readonly CodeBlockRenderer original;
        readonly HtmlFormatter formatter = new();

        public ColorCodeBlockRenderer(CodeBlockRenderer original) => this.original = original;

        protected override void Write(HtmlRenderer renderer, CodeBlock obj)
        {
            var language = obj is FencedCodeBlock fenced && !string.IsNullOrWhiteSpace(fenced.Info)
                ? Languages.FindById(fenced.Info.Trim())
                : null;
            if (language == null)
            {
                original.Write(renderer, obj);
                return;
            }
            renderer.EnsureLine();
            renderer.Write(formatter.GetHtmlString(obj.Lines.ToString(), language));
            renderer.EnsureLine();
        }
    }
}
