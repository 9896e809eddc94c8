/*
 * Edits the list of messages an IMessagesSource holds for one culture: the list is loaded whenever
 * Culture or MessageSource changes, the user inserts new messages at the top or removes existing
 * ones, and the whole list is uploaded back. Model is the editable list, _hasChanges marks edits
 * not yet uploaded, and IsLoading disables every command while a load or upload runs. A newer load
 * cancels the token of an older one through the shared CancellationTokenSource field.
 */
using LorsaRa.Common.Collections;
using LorsaRa.Common.MVVM;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;

namespace LorsaRa.Common.WelcomePage
{
    public class MessagesEditorViewModel : SimpleViewModelBase<NotifyChangeList<Message>>
    {
        #region Constructors

        public MessagesEditorViewModel()
        {
            // The can-execute checks read each of these, so a change to any of them refreshes
            // command availability.
            RefreshCommandsOnPropertyChange(nameof(IsLoading));
            RefreshCommandsOnPropertyChange(nameof(NewMessageHeader));
            RefreshCommandsOnPropertyChange(nameof(NewMessageContent));
            RefreshCommandsOnPropertyChange(nameof(NewMessageUri));
            RefreshCommandsOnPropertyChange(nameof(Culture));
            RefreshCommandsOnPropertyChange(nameof(MessageSource));
            RefreshCommandsOnPropertyChange(nameof(Model));
        }

        #endregion Constructors

        #region Properties

        public string[] AvailableHeaders
        {
            get => _availableHeaders;
            set => SetValue(nameof(AvailableHeaders), _availableHeaders != value, value, ref _availableHeaders);
        }

        public CultureInfo Culture
        {
            get => _culture;
            set => SetValue(nameof(Culture), _culture != value, value, ref _culture);
        }

        public bool IsLoading
        {
            get => _isLoading;
            private set => SetValue(nameof(IsLoading), _isLoading != value, value, ref _isLoading);
        }

        public IMessagesSource MessageSource
        {
            get => _messageSource;
            set => SetValue(nameof(MessageSource), _messageSource != value, value, ref _messageSource);
        }

        public string NewMessageContent
        {
            get => _newMessageContent;
            set => SetValue(nameof(NewMessageContent), _newMessageContent != value, value, ref _newMessageContent);
        }

        public string NewMessageHeader
        {
            get => _newMessageHeader;
            set => SetValue(nameof(NewMessageHeader), _newMessageHeader != value, value, ref _newMessageHeader);
        }

        public string NewMessageUri
        {
            get => _newMessageUri;
            set => SetValue(nameof(NewMessageUri), _newMessageUri != value, value, ref _newMessageUri);
        }

        #endregion Properties

        #region Commands

        public ICommand AddMessageCommand => Commands.FirstOrDefault("AddMessage");
        public ICommand UploadMessagesCommand => Commands.FirstOrDefault("UploadMessages");
        public ICommand RemoveMessageCommand => Commands.FirstOrDefault("Remove");

        #endregion Commands

        #region Protected fields

        /// <summary>
        /// Culture and MessageSource changes both reload the list; as an async void handler it
        /// returns to the setter before the load finishes.
        /// </summary>
        protected override async void DoOnPropertyChanged(string propertyName, object newValue = null,
                                                          object oldValue = null)
        {
            base.DoOnPropertyChanged(propertyName, newValue, oldValue);

            if (propertyName == nameof(Culture))
            {
                await EnsureMessages();
            }
            else if (propertyName == nameof(MessageSource))
            {
                await EnsureMessages();
            }
        }

        protected override void InitCommands()
        {
            Commands.Add(OnAddMessage, OnCanAdd, "AddMessage", ResourceValue<string>.GetValue("AddMessage"));
            Commands.Add(OnUploadMessage, OnCanUploadMessages, "UploadMessages",
                ResourceValue<string>.GetValue("UploadMessages"));
            // The remove command receives the message to remove as its parameter.
            MVVM.Helper.AddRemoveCommand<Message>(Commands, OnRemoveMessage, OnCanRemoveMessages);
        }

        #endregion Protected fields

        #region Private fields

        private CancellationTokenSource _cancellationTokenSource = null;
        private CultureInfo _culture = null;
        private string[] _availableHeaders;
        private string _newMessageContent;
        private string _newMessageHeader;
        private string _newMessageUri;
        private IMessagesSource _messageSource;
        private bool _hasChanges;
        private bool _isLoading;

        #endregion Private fields

        #region Private methods

        /// <summary>
        /// Adding needs a header and content; the link is optional, but when present it must be an
        /// absolute well-formed URI, so a relative value like "docs/intro" keeps the command
        /// disabled.
        /// </summary>
        private bool OnCanAdd()
        {
            if (IsLoading)
            {
                return false;
            }

            if (string.IsNullOrEmpty(NewMessageHeader) || string.IsNullOrEmpty(NewMessageContent))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(NewMessageUri))
            {
                if (!Uri.IsWellFormedUriString(NewMessageUri, UriKind.Absolute))
                {
                    return false;
                }
            }

            return true;
        }

        private bool OnCanUploadMessages()
        {
            // Upload needs a culture, a source, a non-empty list and edits not yet uploaded;
            // removing every message therefore disables it, so an empty list is never sent.
            return !IsLoading &&
                !TypeHelper.IsNull(Culture) &&
                !TypeHelper.IsNull(MessageSource) &&
                !(Model.IsNullOrEmpty()) &&
                _hasChanges;
        }

        private void OnAddMessage()
        {
            var messages = Model;

            // A list created here becomes Model only after the insert succeeds.
            if (TypeHelper.IsNull(messages))
            {
                messages =new NotifyChangeList<Message>();
            }

            try
            {
                // New messages go to the top, stamped with the local time.
                if (string.IsNullOrEmpty(NewMessageUri))
                {
                    messages.Insert(0, new Message(NewMessageHeader, NewMessageContent, DateTime.Now, null));
                }
                else
                {
                    messages.Insert(0, new Message(NewMessageHeader, NewMessageContent, DateTime.Now,
                        new Uri(NewMessageUri, UriKind.Absolute)));
                }
            }
            catch
            {
                // If building the message throws, only the link field is cleared and nothing is
                // added.
                NewMessageUri = null;
                return;
            }

            Model = messages;
            _hasChanges = true;
            NewMessageUri = null;
            // The header is kept so several messages can be added under it in a row.
            NewMessageContent = null;
            // _hasChanges is a plain field and Model may be the same list, so no property change
            // refreshes the commands; this call does.
            Commands.FireCanExecuteChanged();
        }

        private async Task OnUploadMessage()
        {
            IsLoading = true;
            try
            {
                await MessageSource?.UploadMessages(Model.ToArray(), Culture);
                // Cleared only after a successful upload; a failure leaves it set so the upload
                // can be retried.
                _hasChanges = false;
            }
            finally
            {
                // Resetting IsLoading refreshes the commands, which also picks up the cleared
                // _hasChanges.
                IsLoading = false;
            }
        }

        private bool OnCanRemoveMessages(Message message)
        {
            return !IsLoading && message != null && Model != null;
        }

        private void OnRemoveMessage(Message message)
        {
            if (Model == null) { return; }
            Model.Remove(message);
            _hasChanges = true;
        }

        /// <summary>
        /// Loads messages for the current Culture. Each call cancels the token of the load before
        /// it and installs its own source; a call whose source was replaced while it waited
        /// disposes it and returns without touching headers or IsLoading, leaving those to the
        /// newest call.
        /// </summary>
        private async Task EnsureMessages()
        {
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Cancel();
            }

            var messageSource = MessageSource;

            if (messageSource == null)
            {
                // Without a source the editor is cleared and no load starts.
                AvailableHeaders = null;
                NewMessageHeader = null;
                Model = null;
                return;
            }

            IsLoading = true;
            var cancellationTokenSource = new CancellationTokenSource();
            _cancellationTokenSource = cancellationTokenSource;
            try
            {
                Message[] messages =
                    await messageSource.LoadMessages(Culture, cancellationTokenSource.Token);

                if (TypeHelper.IsNull(messages))
                {
                    Model = null;
                }
                else
                {
                    Model = new NotifyChangeList<Message>(messages);
                }
            }
            catch (Exception)
            {
                // A failure in a superseded load must not clear a list that a newer load may have
                // set.
                if (_cancellationTokenSource == cancellationTokenSource)
                {
                    Model = null;
                }
            }

            if (_cancellationTokenSource != cancellationTokenSource)
            {
                cancellationTokenSource.Dispose();
                return;
            }

            // Headers are read from the source after loading, and the first becomes the default
            // header for new messages.
            AvailableHeaders = messageSource.AvailableHeaders;
            NewMessageHeader = AvailableHeaders?.FirstOrDefault();
            IsLoading = false;

            // At this point the field still holds this call's own source, so it is disposed and
            // cleared.
            if (_cancellationTokenSource != null)
            {
                _cancellationTokenSource.Dispose();
                _cancellationTokenSource = null;
            }
        }

        #endregion Private methods
    }
}
