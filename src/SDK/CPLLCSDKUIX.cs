/*
 * The markup pieces a page is put together from: a header naming which parts of the host's frame
 * the page shows, the page itself, groups of controls and of buttons, and a footer. Each piece is
 * one or more lines of HTML-like text, each line ending in a newline; an indent is that many
 * spaces before the line.
 */
using System;
using System.Net;

namespace SOLNOTEC.SDK
{
    public static class CPLLCSDKUIX
    {
        /// <summary>The indent of a page inside the header; its controls go deeper.</summary>
        private const int pageIndent = 9;

        public static string uiHeader(bool hasHome, bool hasRoom) => uiHeader(hasHome, hasRoom, false, false, false);

        /// <summary>
        /// Opens the markup; e.g. uiHeader(false, true) gives
        /// &lt;ui home="false" room="true" settings="false" tileOnly="false" pin="false"&gt;.
        /// </summary>
        public static string uiHeader(bool hasHome, bool hasRoom, bool hasSettings, bool hasTileOnly, bool hasPin)
            => $"<ui home=\"{flag(hasHome)}\" room=\"{flag(hasRoom)}\" settings=\"{flag(hasSettings)}\" tileOnly=\"{flag(hasTileOnly)}\" pin=\"{flag(hasPin)}\">\n";

        public static string uiPageBegin(string id, bool visible) => $"{pad(pageIndent)}<page id=\"{text(id)}\" visible=\"{flag(visible)}\">\n";

        public static string uiPageEnd() => pad(pageIndent) + "</page>\n";

        public static string uiControlGroupBegin(string name, int indent) => $"{pad(indent)}<controlGroup name=\"{text(name)}\">\n";

        public static string uiControlGroupEnd(int indent) => pad(indent) + "</controlGroup>\n";

        public static string uiButtonGroupBegin(int indent) => pad(indent) + "<buttonGroup>\n";

        public static string uiButtonGroupEnd(int indent) => pad(indent) + "</buttonGroup>\n";

        /// <summary>
        /// Closes the markup, with a footer line when footer is not empty.
        /// </summary>
        public static string uiFooter(string footer) => (string.IsNullOrEmpty(footer) ? string.Empty : $"<footer>{text(footer)}</footer>\n") + "</ui>\n";

        private static string pad(int indent) => new string(' ', Math.Max(0, indent));

        private static string flag(bool value) => value ? "true" : "false";

        private static string text(string value) => WebUtility.HtmlEncode(value ?? string.Empty);
    }
}
