/*
 * Renders HTML into a MigraDoc section through a converter whose output is a delegate applied to
 * that section.
 */
using MigraDoc.DocumentObjectModel;
using System;

namespace Business.Utils
{
    public static class SectionExtensions
    {
        public static Section AddHtml(this Section section, string html)
        {
            return SectionExtensionsAction.Add(section, html, new HtmlConverter());
        }
    }

    public static class SectionExtensionsAction
    {
        public static Section Add(this Section section, string contents, IConverter converter)
        {
            // An empty string also throws ArgumentNullException, not ArgumentException.
            if (string.IsNullOrEmpty(contents))
            {
                throw new ArgumentNullException("contents");
            }
            if (converter == null)
            {
                throw new ArgumentNullException("converter");
            }
            // The delegate from Convert writes into the section in place, and the same instance is
            // returned so calls can chain.
            converter.Convert(contents)(section);
            return section;
        }
    }
}
