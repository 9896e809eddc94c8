/*
 * Drives a cancelable progress display from a SerializerWriter's events. Assigning Writer moves
 * the progress and completion handlers from the old writer to the new one in DoOnPropertyChanged.
 * Each progress event sets ProgressPercentage, and either cancellation or completion hides the
 * view.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Documents.Serialization;


namespace LorsaRa.UI.WPF
{
    public class SerializerWriterCancelProgressViewModel : CancelProgresViewModel
    {
        private SerializerWriter _writer;

        public SerializerWriter Writer
        {
            get { return _writer; }
            // The change is raised only when the writer differs. DoOnPropertyChanged below relies
            // on getting the old and new writers so it can move the event handlers.
            set { SetValue<SerializerWriter>("Writer", _writer != value, value, ref _writer, true); }
        }

        public override void Cancel()
        {
            if (Writer != null)
            {
                // Any exception from CancelAsync is discarded, so the view is hidden either way.
                try
                {
                    Writer.CancelAsync();
                }
                catch
                {
                }
            }

            IsVisible = false;      // CancelAsync is synchronous operation, so I can close it now
        }

        /// <summary>
        /// Override to map the writer's percentage onto another range; the base passes it through
        /// unchanged.
        /// </summary>
        protected virtual int ComputeProgressPercentage(WritingProgressChangedEventArgs e)
        {
            return e.ProgressPercentage;
        }

        protected override void DoOnPropertyChanged(string propertyName, object newValue = null, object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == "Writer")
            {
                if (oldValue != null)
                {
                    (oldValue as SerializerWriter).WritingProgressChanged -= OnWriterWritingProgressChanged;
                    (oldValue as SerializerWriter).WritingCompleted -= OnWriterWritingCompleted;
                }

                if (newValue != null)
                {
                    (newValue as SerializerWriter).WritingProgressChanged += OnWriterWritingProgressChanged;
                    (newValue as SerializerWriter).WritingCompleted += OnWriterWritingCompleted;
                }
            }
        }

        private void OnWriterWritingCompleted(object sender, WritingCompletedEventArgs e)
        {
            IsVisible = false;      // WritingCompleted is not synced with CancelAsync call, it could come later, so I have to close it in CancelAsync method
        }

        private void OnWriterWritingProgressChanged(object sender, WritingProgressChangedEventArgs e)
        {
            ProgressPercentage = ComputeProgressPercentage(e);
        }
    }
}
