/*
 * A section that, once the flow document is ready, moves all of its blocks into an inner
 * margin-free section inside a Figure, so the content is laid out as one piece, and marks each
 * paragraph to keep with the next block. The constructor registers it with Report as a report
 * control. Only OnFlowDocumentReady does any work; the page hooks are empty.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Documents;

namespace LorsaRa.UI.WPF.Reports
{
    public class KeepTogetherSection : Section, IReportControl
    {
        public KeepTogetherSection()
        {
            Report.AddReportControl(this);
        }

        public void KeepContentTogether()
        {
            Section keepContentTogetheSection = new Section() {Margin = new Thickness(0), Padding = new Thickness(0)};
            IList blocks = this.Blocks;
            // The loop relies on each Add moving the first block out of this section, which lowers
            // the count until it reaches zero.
            while (blocks.Count > 0)
            {
                Object b = blocks[0];
                if (b is Paragraph)
                {
                    (b as Paragraph).KeepWithNext = true;
                }
                keepContentTogetheSection.Blocks.Add(b as Block);
            }

            Figure fig = new Figure(keepContentTogetheSection)
            {
                HorizontalAnchor = FigureHorizontalAnchor.ColumnLeft,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                CanDelayPlacement = false
            };
            Blocks.Add(new Paragraph(fig) {LineHeight = 0.1, KeepTogether = true, Margin = new Thickness(0), Padding = new Thickness(0)});
        }

        public virtual void OnFlowDocumentReady()
        {
            KeepContentTogether();
        }

        public void OnPageConnected()
        {
        }

        public void OnPageDisconnected()
        {
        }
    }
}
