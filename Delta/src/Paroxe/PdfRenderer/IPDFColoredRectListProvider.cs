/*
 * Lets an implementer supply, for a given PDFPage, a list of colored rectangles for that page's
 * background.
 */
using System.Collections;
using System.Collections.Generic;
using Paroxe.PdfRenderer.Internal;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public interface IPDFColoredRectListProvider
    {
        IList<PDFColoredRect> GetBackgroundColoredRectList(PDFPage page);
    }
}
