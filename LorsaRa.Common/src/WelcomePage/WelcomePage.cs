/*
 * Drives a start page that shows recent projects, links, a logo and messages loaded from an
 * IMessagesSource. Setting MessagesSource starts UpdateMessagesAsync; each new Messages array
 * updates HasMessages and recomputes the recent messages against MessagesDateTime, and moving
 * MessagesDateTime recomputes them again. A shared CancellationTokenSource field lets each load
 * cancel the one before it, and only the newest load resets IsLoading.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.Documents;
using LorsaRa.Common.MVVM;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace LorsaRa.Common.WelcomePage
{
    public class WelcomePage : SimpleViewModelBase<object>
    {
        #region Constructors

        public WelcomePage(DocumentsViewModel documents, IMessagesSource messagesSource)
        {
            ValidationHelper.ValidateNonNullArgument(documents, nameof(documents));
            _documents = documents;
            // The recency cutoff starts at midnight one month before today; Message.UpdateIsRecent
            // compares each message against it.
            _messagesDateTime = DateTime.Today.AddMonths(-1);
            // Assigned to the field directly, so no load starts here; UpdateMessagesAsync must be
            // called or MessagesSource set to load messages.
            _messagesSource = messagesSource;
        }

        #endregion Constructors

        #region Properties

        public DocumentsViewModel Documents => _documents;

        public bool IsEnabled
        {
            get => _isEnabled;
            set => SetValue(nameof(IsEnabled), _isEnabled != value, value, ref _isEnabled);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetValue(nameof(IsLoading), _isLoading != value, value, ref _isLoading);
        }

        public IMessagesSource MessagesSource
        {
            get => _messagesSource;
            set => SetValue(nameof(MessagesSource), _messagesSource != value, value, ref _messagesSource);
        }

        public Message[] Messages
        {
            get => _messages;
            private set => SetValue(nameof(Messages), _messages != value, value, ref _messages);
        }

        public Message[] RecentMessages
        {
            get => _recentMessages;
            private set => SetValue(nameof(RecentMessages), _recentMessages != value, value, ref _recentMessages);
        }

        public bool HasMessages
        {
            get => _hasMessages;
            private set => SetValue(nameof(HasMessages), _hasMessages != value, value, ref _hasMessages);
        }

        public int NumberOfRecentMessages
        {
            get => _numberOfRecentMessages;
            private set => SetValue(nameof(NumberOfRecentMessages), _numberOfRecentMessages != value, value,
                ref _numberOfRecentMessages);
        }

        public DateTime MessagesDateTime
        {
            get => _messagesDateTime;
            set => SetValue(nameof(MessagesDateTime), _messagesDateTime != value, value, ref _messagesDateTime);
        }

        public IEnumerable<RecentFile> RecentProjects
        {
            get => _recentProjects;
            set => SetValue(nameof(RecentProjects), _recentProjects != value, value, ref _recentProjects);
        }

        public Hyperlink[] WelcomePageHyperlinks
        {
            get => _welcomePageHyperlinks;
            set => SetValue(nameof(WelcomePageHyperlinks), value, ref _welcomePageHyperlinks, false);
        }

        #endregion Properties

        #region Public methods

        public virtual string Id => "WelcomePage";

        public object Logo
        {
            get => _logo;
            set => SetValue(nameof(Logo), _logo != value, value, ref _logo);
        }

        /// <summary>
        /// Loads messages for the culture from CultureSelector, cancelling the token of any earlier
        /// pending load first. Cancellation clears Messages; other failures propagate to the
        /// caller.
        /// </summary>
        public async Task UpdateMessagesAsync()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }

            if (MessagesSource == null)
            {
                // Without a source the list is cleared and no load starts.
                Messages = null;
                return;
            }

            IsLoading = true;
            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;
            try
            {
                // The culture is null when there is no CultureSelector instance, and the source
                // receives it as is.
                var messages =
                    await MessagesSource?.LoadMessages(CultureSelector.Instance?.Culture,
                        cancellationTokenSource.Token);

                Messages = messages;
            }
            catch (OperationCanceledException)
            {
                Messages = null;
            }
            finally
            {
                // Only the newest load clears the field and IsLoading, so an older load finishing
                // late cannot end a newer load's loading state.
                if (_cancellationTokenSource == cancellationTokenSource)
                {
                    _cancellationTokenSource = null;
                    IsLoading = false;
                }

                // Each call disposes its own source, current or not.
                cancellationTokenSource.Dispose();
            }
        }

        #endregion Public methods

        #region Protected fields

        protected override void InitCommands()
        {
            Commands.Add(OnSetMessagesDateTime, null, "SetMessagesDateTime", "SetMessagesDateTime");
        }

        #endregion Protected fields

        #region Private methods

        private void OnSetMessagesDateTime()
        {
            // Moving the cutoff to now triggers UpdateRecentMessages through DoOnPropertyChanged.
            MessagesDateTime = DateTime.Now;
        }

        /// <summary>
        /// Flags each message as recent or not against MessagesDateTime, then publishes the count
        /// and the recent subset; with no messages they become 0 and null.
        /// </summary>
        protected void UpdateRecentMessages()
        {
            if (Messages == null)
            {
                NumberOfRecentMessages = 0;
                RecentMessages = null;
                return;
            }

            // The flags must be updated before they are counted and filtered below.
            Messages.Each(m => { m.UpdateIsRecent(MessagesDateTime); });
            NumberOfRecentMessages = Messages.Count(m => { return m.IsRecent; });
            RecentMessages = Messages.Where(m => { return m.IsRecent; }).ToArray();
        }

        /// <summary>
        /// Keeps derived message state in step: new messages or a moved cutoff recompute the recent
        /// set, and a new source starts a reload. As an async void handler it returns to the setter
        /// before that reload finishes.
        /// </summary>
        protected override async void DoOnPropertyChanged(string propertyName, object newValue = null,
                                                          object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(Messages))
            {
                // HasMessages is false for both null and an empty array.
                HasMessages = !Messages.IsNullOrEmpty();
                UpdateRecentMessages();
            }
            else if (propertyName == nameof(MessagesDateTime))
            {
                UpdateRecentMessages();
            }
            else if (propertyName == nameof(MessagesSource))
            {
                try
                {
                    await UpdateMessagesAsync();
                }
                catch (Exception)
                {
                    // Any load failure other than cancellation ends with Messages set to null,
                    // which in turn resets the recent count and list.
                    Messages = null;
                }
            }
        }

        #endregion Private methods

        #region Private fields

        private CancellationTokenSource _cancellationTokenSource = null;
        private Hyperlink[] _welcomePageHyperlinks;
        private DocumentsViewModel _documents;
        private DateTime _messagesDateTime;
        private object _logo;
        private bool _isEnabled;
        private bool _isLoading;
        private IEnumerable<RecentFile> _recentProjects;
        private int _numberOfRecentMessages;
        private bool _hasMessages;
        private IMessagesSource _messagesSource;
        private Message[] _messages;
        private Message[] _recentMessages;

        #endregion Private fields
    }
}
