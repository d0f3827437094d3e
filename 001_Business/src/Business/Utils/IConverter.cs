/*
 * Turns a content string into a delegate that fills a MigraDoc Section.
 */
using MigraDoc.DocumentObjectModel;
using System;

namespace Business.Utils
{
    public interface IConverter
    {
        Action<Section> Convert(string contents);
    }
}
