/*
 * A fixed number of text lines on a page: string properties name + "1" to name + lines, filled in
 * order from a list of texts; lines beyond the texts are blank and texts beyond the lines dropped.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;

namespace SOLNOTEC.SDK.Extension
{
    public class CPLLCSDKExtensionUITextList
    {
        private readonly ICPLLCOwner owner;
        private readonly string name;
        private readonly string[] texts;

        public Action<string>? onConsole;
        public Action<string, Exception>? onException;

        public CPLLCSDKExtensionUITextList(ICPLLCOwner owner, string name, int order, int lines, bool a, bool b)
        {
            this.owner = owner;
            this.name = name;
            texts = new string[Math.Max(0, lines)];
            Array.Fill(texts, string.Empty);
        }

        public void Link(bool isTesting) => onConsole?.Invoke($"{name}.Link isTesting={isTesting}");

        public void initializeUI() => show();

        public void establishProperties() => show();

        /// <summary>
        /// The lines as one block; e.g. &lt;textList property="text" lines="20" /&gt; for text1 to text20.
        /// </summary>
        public string createUI(int indent)
            => $"{new string(' ', Math.Max(0, indent))}<textList property=\"{WebUtility.HtmlEncode(name)}\" lines=\"{texts.Length.ToString(CultureInfo.InvariantCulture)}\" />\n";

        public void setLines(List<string> lines)
        {
            for (int i = 0; i < texts.Length; i++) texts[i] = i < lines.Count ? lines[i] ?? string.Empty : string.Empty;
            show();
        }

        public void Dispose() => onConsole?.Invoke($"{name}.Dispose");

        private void show()
        {
            for (int i = 0; i < texts.Length; i++) owner.Base.show(name + (i + 1).ToString(CultureInfo.InvariantCulture), texts[i]);
        }
    }
}
