#region

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

using LorsaRa.Common.Collections;
using LorsaRa.Common.Events;
using LorsaRa.Common.PropertyDefinitions;

using DynamicPropertyChangedEventArgs = LorsaRa.Common.Collections.DynamicProperties.PropertyChangedEventArgs;
using DynamicSubPropertyChangedEventArgs = LorsaRa.Common.Collections.DynamicProperties.SubPropertyChangedEventArgs;
using PropertyChangedEventArgs = LorsaRa.Common.Events.PropertyChangedEventArgs;
using SubPropertyChangedEventArgs = LorsaRa.Common.Events.SubPropertyChangedEventArgs;

#endregion
namespace LorsaRa.Common.Actions
{
	/// <summary>
	/// This class is used to create undo/redo behevior. 
	/// By providing a standart implementation it tries to ease implementation of use cases that
	/// require undo/redo capabilities.
	/// 
	/// /// See <see cref="Current"/> for ready to use static object to accumulate undo/redo actions of the whole program.
	/// 
	/// </summary>
	public partial class ActionStack : INotifyPropertyChanged
	{
		/// <summary>
		/// Shared instance used by SuppressCurrent. While it is null, SuppressCurrent returns a
		/// disposable that does nothing.
		/// </summary>
		public static ActionStack Current = null;

		/// <summary>
		/// Set for the duration of Undo and Redo so that change events raised while actions are
		/// reverted or replayed are not recorded as new actions.
		/// </summary>
		private bool _skip;
		private bool _isUndoInProgress;
		private bool _isRedoInProgress;
		private int _capacity;
		private SuppressHelper _suppressHelper;
		private Transaction _transaction;
		/// <summary>
		/// The newest action sits at the head (First) of each list. When a list is at capacity, the
		/// oldest entry at the tail is dropped; e.g. capacity 3 holding C,B,A becomes D,C,B after
		/// adding D.
		/// </summary>
		private LinkedList<IAction> _undoStack;
		private LinkedList<IAction> _redoStack;
		/// <summary>
		/// Parallel lists, filled only while AddActionFromEvent runs. Entry i of one is read
		/// together with entry i of the other, and both are emptied after each event.
		/// </summary>
		private List<object> _subSenders;
		private List<EventArgs> _subEventArgs;

		public ActionStack(int capacity)
		{
			// Zero is accepted; a negative capacity is rejected.
			ValidationHelper.ValidateArgument(capacity, 0, ComparisonOperators.GreaterOrEqual, "capacity");
			
			_undoStack = new LinkedList<IAction>();
			_redoStack = new LinkedList<IAction>();

			_subSenders = new List<object>();
			_subEventArgs = new List<EventArgs>();

			_suppressHelper = new SuppressHelper(this);
			_capacity = capacity;
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public event EventHandler TransactionEnd;

		/// <summary>
		/// Undo and redo are reported unavailable while a transaction is open, matching the
		/// exceptions thrown by Undo and Redo.
		/// </summary>
		public bool CanUndo => _undoStack.Count > 0 && _transaction==null;

		public bool CanRedo => _redoStack.Count > 0 && _transaction == null;

		public bool IsSuppresed => _skip || _suppressHelper.IsSuppressing;
		
		public bool IsTransactionInProgress => _transaction != null;

		public IEnumerable<IAction> UndoActions => _undoStack;

		public string CurrentUndoActionName
		{
			get
			{
				if (_undoStack.Count > 0)
					return _undoStack.First().Name;
				else
					return null;
			}
		}

		public string CurrentRedoActionName
		{
			get
			{
				if (_redoStack.Count > 0)
					return _redoStack.First().Name;
				else
					return null;
			}
		}

		public Predicate<string> SkipPropertyChangePredicate { get; set; }

		public int Capacity
		{
			get { return _capacity; }
			set
			{
				ValidationHelper.ValidateArgument(value, 0, ComparisonOperators.GreaterOrEqual, "Capacity");
				_capacity = value;
			}
		}

		/// <summary>
		/// Cleares stack and all transactions
		/// </summary>
		public void Clear()
		{
			// An open transaction is dropped without being pushed, so its gathered actions are
			// lost.
			_transaction = null;

			_undoStack.Clear();
			_redoStack.Clear();

			OnPropertyChanged("UndoActions");
			OnPropertyChanged("CurrentUndoActionName");
			OnPropertyChanged("CurrentRedoActionName");
		}

		/// <summary>
		/// Removes last acton from the undo action collection.
		/// </summary>
		public void RemoveLastUndoAction()
		{
			if (_transaction != null)
				throw new InvalidOperationException("Can't remove last action while transaction is in progress. Transaction name: " + _transaction.Name);

			if (_undoStack.Count == 0)
				return;

			// First is the most recent action, so this drops the newest undo entry, not the
			// oldest.
			_undoStack.RemoveFirst();

			if (_undoStack.Count == 0)
			{
				// Raised only when CanUndo flips to false.
				OnPropertyChanged("CanUndo");
			}
			OnPropertyChanged("UndoActions");
			OnPropertyChanged("CurrentUndoActionName");
		}

		/// <summary>
		/// Removes last acton from the redo action collection.
		/// </summary>
		public void RemoveLastRedoAction()
		{
			if (_transaction != null)
				throw new InvalidOperationException("Can't remove last action while transaction is in progress. Transaction name: " + _transaction.Name);

			if (_redoStack.Count == 0)
				return;

			_redoStack.RemoveFirst();

			if (_redoStack.Count == 0)
			{
				OnPropertyChanged("CanRedo");
			}

			OnPropertyChanged("RedoActions");
			OnPropertyChanged("CurrentRedoActionName");
		}

		/// <summary>
		/// When this method is called the shole action stack is suppressed until the returned disposable object is disposed.
		/// </summary>
		/// <returns></returns>
		public IDisposable Suppress()
		{
			// Suppression nests on one shared counter, and every call returns the same helper.
			// Recording resumes only after each call has been matched by a Dispose.
			_suppressHelper.Increment();
			return _suppressHelper;
		}

		/// <summary>
		/// When this method is called the shole action stack is suppressed until the returned disposable object is disposed.
		/// </summary>
		/// <returns></returns>
		public static IDisposable SuppressCurrent()
		{
			if (Current == null)
				return new FooDisposable();

			return Current.Suppress();
		}

		/// <summary>
		/// Opens a new transaction. If a transaction was already in progress it is ended first.
		/// </summary>
		/// <param name="name"></param>
		public void BeginTransactionVoid(string name)
		{
			// Unlike BeginTransaction, this commits the open transaction and starts a fresh one.
			if(_transaction != null)
			{
				EndTransaction();
			}

			_transaction = new Transaction(name);
		}

		/// <summary>
		/// Opens undoable transaction that you can use in <code>using</code> clause, so the transaction is properly closed.
		/// If a transaction was already in progress it returns disposable that will have no effect 
		/// and the transaction won't be closed.
		/// Also you can call BeginTransaction and CloseTransaction explicitly if you don't like using clause.
		/// 
		/// When this this transaction is in progress any call to Add or AddActionFromEvent will
		/// become part of it.
		/// </summary>
		/// <param name="name"></param>
		/// <returns></returns>
		public NewTransactionRecord BeginTransaction(string name)
		{
			// Nested call: the returned record does not end the transaction on dispose, so only
			// the outermost using block commits it.
			if (_transaction != null) 
				return new NewTransactionRecord(this, _transaction, false);
			
			_transaction = new Transaction(name);

			return new NewTransactionRecord(this, _transaction, true);
		}

		public ResumedTransactionRecord ResumeTransaction(Transaction transaction)
		{
			ValidationHelper.ValidateNonNullArgument(transaction, "Transaction");
			
			// The transaction that was open is kept in the record and restored when it is
			// disposed. The resumed transaction is not pushed to the undo stack here.
			ResumedTransactionRecord result = new ResumedTransactionRecord(this, transaction, _transaction);
			_transaction = transaction;
			return result;
		}

		/// <summary>
		/// Closes transaction. Returns true if transaction stack change has been formed (at least one action has been added to the transaction)
		/// </summary>
		/// <returns></returns>
		public bool EndTransaction()
		{
			// A missing or empty transaction is dropped and leaves both stacks unchanged.
			if (_transaction == null || _transaction.ActionsCount == 0)
			{
				_transaction = null;
				return false;
			}

			// The whole transaction counts as a single entry toward capacity.
			if (_undoStack.Count == _capacity)
				_undoStack.RemoveLast();
				
			_undoStack.AddFirst(_transaction);

			_transaction = null;

			// Committing a new change makes the redo history invalid.
			if (_redoStack.Count > 0)
			{
				_redoStack.Clear();
				OnPropertyChanged("CurrentRedoActionName");
				OnPropertyChanged("CanRedo");
			}

			OnPropertyChanged("CurrentUndoActionName");
			OnPropertyChanged("UndoActions");
			// A count of 1 means the stack was empty before, so CanUndo has just become true.
			if (_undoStack.Count == 1)
				OnPropertyChanged("CanUndo");

			TransactionEnd?.Invoke(this, EventArgs.Empty);

			return true;
		}

		/// <summary>
		/// Cancels transaction. Transaction must have not been
		/// commited yet. Important - to abort the transaction after
		/// EndTransaction has been called - call Undo.
		/// </summary>
		public void DiscardCurrentTransaction()
		{
			// Gathered actions are dropped; nothing already applied is reverted.
			_transaction = null;
		}
		

		/// <summary>
		/// Adds supplied action to the stack (to the undo stack). If transaction is currently in progress - the action will be added to that transaction only.
		/// </summary>
		/// <param name="action"></param>
		public void Add(IAction action)
		{
			ValidationHelper.ValidateNonNullArgument(action, "action");

			// Changes made while suppressed or during Undo/Redo are ignored.
			if (_skip || IsSuppresed)
				return;

			if (_transaction != null)
			{
				// Inside a transaction the action is only buffered. The stacks change when
				// EndTransaction runs, so no notifications are raised here.
				_transaction.Add(action);
				return;
			}

			if (_undoStack.Count == 0)
				_undoStack.AddFirst(action);
			else if (!_undoStack.First().Equals(action))
			{
				if (_undoStack.Count == _capacity)
					_undoStack.RemoveLast();

				_undoStack.AddFirst(action);
			}
			else
				return;

			OnPropertyChanged("CurrentUndoActionName");

			if (_redoStack.Count > 0)
			{
				_redoStack.Clear();
				OnPropertyChanged("CurrentRedoActionName");
				OnPropertyChanged("CanRedo");
			}

			OnPropertyChanged("UndoActions");
			if (_undoStack.Count == 1)
				OnPropertyChanged("CanUndo");
		}

		/// <summary>
		/// Supplied event argement is converted to an action, and it is added to the undo stack. If transaction is currently in progress - the action will be added to that transaction only.
		/// </summary>
		public void AddActionFromEvent(object sender, EventArgs e)
		{
			if (_skip || IsSuppresed)
				return;

			// The argument chain and sender chain are stacked before dispatch so
			// GetChangedPropertyName and DoAddFromEvent can walk nested sub-property events by a
			// shared index.
			Collections.Helper.Add(_subEventArgs, Events.Helper.Arguments(e));
			_subSenders.Add(sender);
			Collections.Helper.Add(_subSenders, Events.Helper.SubSenders(e));
			
			DoAddFromEvent(sender, e);

			// Cleared after every event so nothing carries over to the next one.
			_subEventArgs.Clear();
			_subSenders.Clear();
		}

		/// <summary>
		/// Applies last action from the actions undo stack and put it onto redo stack.
		/// </summary>
		public void Undo()
		{
			if (_transaction != null)
				throw new InvalidOperationException("Can't do undo while transaction is in progress. Transaction name: " + _transaction.Name);

			if (_undoStack.Count == 0)
				return;

			// The action leaves the undo stack before it runs, so a failed undo is not retried.
			_skip = true;
			_isUndoInProgress = true;

			IAction action = _undoStack.First();
			_undoStack.RemoveFirst();
			
			try
			{
				// Only a successful undo moves the action to the redo stack; a false result drops
				// it and only logs the failure.
				if (action.Undo())
				{
					if (_redoStack.Count == _capacity)
						_redoStack.RemoveLast();

					_redoStack.AddFirst(action);
				}
				else
				{
					string message = "Undo failed. Action name : " + action.Name + ".";
					ApplicationLog.Instance.AddEntry(message);
				}
			}
			catch (Exception exc)
			{
				// On an exception the action has already left the undo stack and is not put back.
				// _skip is reset so later changes are recorded again.
				_skip = false;
				throw new InvalidOperationException("Undo exception. Action name : " + action.Name + ".", exc);
			}

			if (_undoStack.Count == 0)
				OnPropertyChanged("CanUndo");

			if (_redoStack.Count == 1)
				OnPropertyChanged("CanRedo");

			OnPropertyChanged("UndoActions");
			OnPropertyChanged("CurrentUndoActionName");
			OnPropertyChanged("CurrentRedoActionName");
			_skip = false;
			_isUndoInProgress = false;
			// Raised after the flags are cleared, so handlers may record new actions.
			UndoCompleted?.Invoke(this, EventArgs.Empty);
		}

		public void Redo()
		{
			if (_transaction != null)
				throw new InvalidOperationException("Can't do redo while transaction is in progress. Transaction name: " + _transaction.Name);

			if (_redoStack.Count == 0)
				return;

			_skip = true;
			_isRedoInProgress = true;
			IAction action = _redoStack.First();
			_redoStack.RemoveFirst();
			
			try
			{
				if (action.Redo())
				{
					// A successful redo returns the action to the undo head; the rest of the redo
					// stack is kept.
					_undoStack.AddFirst(action);
				}
				else
				{
					string message = "Redo failed. Action name : " + action.Name + ".";
					ApplicationLog.Instance.AddEntry(message);
				}
			}

			catch (Exception e)
			{
				_skip = false;
				throw new InvalidOperationException("Redo exception. Action name : " + action.Name + ".", e);
			}

			if (_undoStack.Count == 1)
				OnPropertyChanged("CanUndo");

			if (_redoStack.Count == 0)
				OnPropertyChanged("CanRedo");

			OnPropertyChanged("UndoActions");
			OnPropertyChanged("CurrentUndoActionName");
			OnPropertyChanged("CurrentRedoActionName");
			_skip = false;
			_isRedoInProgress = false;
			RedoCompleted?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Reopens the newest undo entry as the open transaction so further changes join it. The
		/// entry leaves the stack and returns only through EndTransaction. Returns null when there
		/// is nothing to undo.
		/// </summary>
		public IDisposable BeginTransactionFromLastAction()
		{
			if (_transaction != null)
				return new NewTransactionRecord(this, _transaction, false);

			if (_undoStack.Count == 0)
				return null;

			IAction action = _undoStack.First();
			_undoStack.RemoveFirst();

			if (action is Transaction)
			{
				_transaction = action as Transaction;
				return new NewTransactionRecord(this, _transaction, true);
			}
			else
			{
				// A single action is wrapped in a new transaction carrying the action's name.
				_transaction = new Transaction(action.Name);
				_transaction.Add(action);
				return new NewTransactionRecord(this, _transaction, true);
			}
		}

		/// <summary>
		/// Makes a string that is ready to be added as an action to action stack.
		/// </summary>
		/// <param name="propertyName">Name of changed property (PropertyDefinition.Name)</param>
		/// <returns></returns>
		public static string FormatPropertyChangedActionName(string propertyName)
		{
			// The resource prefix and the property name are joined by one space.
			return ResourceValue<string>.GetValue("ActionStack_PropertyChangePrefix") + " " + propertyName;
		}

		public int UndoActionsCount()
		{
			return _undoStack.Count;
		}

		public int RedoActionsCount()
		{
			return _redoStack.Count;
		}

		public bool IsUndoInProgress()
		{
			return _isUndoInProgress;
		}

		public bool IsRedoInProgress()
		{
			return _isRedoInProgress;
		}

		/// <summary>
		/// Tries to guess name of changed property from the senders stack and formats it as an action name. 
		/// It is used if name of changed property was not provided somehow explicitely.
		/// 
		/// If it can't guess - returns null.
		/// </summary>
		/// <returns></returns>
		private string GetChangedPropertyName()
		{
			string result = string.Empty;

			// Walks from the innermost (last added) event outward and stops at the first property
			// it can resolve. Indexed item changes are skipped.
			for (int i = _subSenders.Count - 1; i >= 0; i--)
			{
				object sender = _subSenders[i];
				EventArgs args = _subEventArgs[i];

				if (args is IndexedItemsChangedEventArgs<int>)
					continue;

				if (args is DynamicPropertyChangedEventArgs)
				{
					var typedArgs = args as DynamicPropertyChangedEventArgs;
					result = PropertyDefinitions.Helper.NameWithMetadata(typedArgs.Property.Property, sender);
					break;
				}

				if (args is DynamicSubPropertyChangedEventArgs)
				{
					var typedArgs = args as DynamicSubPropertyChangedEventArgs;
					result = PropertyDefinitions.Helper.NameWithMetadata(typedArgs.Property.Property, sender);
					break;
				}

				string propertyName = string.Empty;

				if (args is PropertyChangedEventArgs)
					propertyName = (args as PropertyChangedEventArgs).PropertyName;
				else if (args is SubPropertyChangedEventArgs)
					propertyName = (args as SubPropertyChangedEventArgs).ParentPropertyName;

				if (string.IsNullOrEmpty(propertyName)) 
					continue;
				
				// Looks for a field named after the property plus "Property", e.g. "Width" becomes
				// "WidthProperty". The field is read as static and must hold an IProperty.
				propertyName = propertyName + "Property";

				// The first type from TypeHelper.Types that has a matching field wins.
				foreach (Type type in TypeHelper.Types(sender.GetType(), true, false, false))
				{
					FieldInfo fi = type.GetField(propertyName);
					if (fi != null)
					{
						IProperty prop = fi.GetValue(null) as IProperty;
						if (prop != null)
						{
							result = PropertyDefinitions.Helper.NameWithMetadata(prop, sender);
							break;
						}
					}
				}
			
				if (!string.IsNullOrEmpty(result))
					break;
			}

			if (!string.IsNullOrEmpty(result))
			{
				return FormatPropertyChangedActionName(result);
			}

			return null;
		}
		
		private void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
		}

		public event EventHandler UndoCompleted;

		public event EventHandler RedoCompleted;

		private void DoAddFromEvent(object sender, EventArgs e)
		{
			if (e is PropertyChangedEventArgs)
			{
				PropertyChangedEventArgs args = e as PropertyChangedEventArgs;

				// When the predicate returns true for the property name, the change is not
				// recorded at all.
				if (SkipPropertyChangePredicate != null && SkipPropertyChangePredicate(args.PropertyName))
					return;

				string actionName = string.Empty;

				// Inside a transaction, every recorded action takes the transaction's name.
				if (_transaction != null)
					actionName = _transaction.Name;

				// Both special argument types pass the outer PropertyChangedEventArgs check, so
				// they must be tested before the plain case.
				if (e is IndexedItemsChangedEventArgs<int>)
				{
					IndexedItemsChangedEventArgs<int> typedArgs = e as IndexedItemsChangedEventArgs<int>;

					IndexedItemsChangedAction previousAction = GetActionFromTheEnd<IndexedItemsChangedAction>();
					// A change merges into the latest action of the same kind when that action
					// accepts it, so a burst of edits undoes in one step.
					if (previousAction != null && previousAction.MergeFrom(sender, typedArgs))
						return;

					if (string.IsNullOrEmpty(actionName))
						actionName = GetChangedPropertyName();

					Add(new IndexedItemsChangedAction(actionName, sender, typedArgs));
					return;
				}

				if (e is DynamicPropertyChangedEventArgs)
				{
					DynamicPropertyChangedEventArgs typedArgs = e as DynamicPropertyChangedEventArgs;

					DynamicPropertyChangedAction previousAction = GetActionFromTheEnd<DynamicPropertyChangedAction>();
					if (previousAction != null && previousAction.MergeFrom(sender, typedArgs))
						return;

					if (string.IsNullOrEmpty(actionName))
						actionName = GetChangedPropertyName(); 

					Add(new DynamicPropertyChangedAction(actionName, sender as IHaveDynamicProperties, typedArgs));
					return;
				}

				PropertyChangedAction previousPropertyAction = GetActionFromTheEnd<PropertyChangedAction>();
				if (previousPropertyAction != null && previousPropertyAction.MergeFrom(sender, args))
					return;
				
				if (_transaction != null)
				{
					// Starts at 1 because offset 0 was tried just above; older actions in the
					// transaction also get a chance to absorb the change.
					for (int i = 1; i < _transaction.ActionsCount; i++)
					{
						previousPropertyAction = _transaction.GetActionFromTheEnd<PropertyChangedAction>(i);
						if (previousPropertyAction != null && previousPropertyAction.MergeFrom(sender, args))
							return;
					}
				}

				if (string.IsNullOrEmpty(actionName))
					actionName = GetChangedPropertyName(); 

				Add(new PropertyChangedAction(actionName, sender, args));

				return;
			}

			if (e is SubPropertyChangedEventArgs || e is DynamicSubPropertyChangedEventArgs)
			{
				// Sub-property events are unwrapped to the innermost sender and arguments and
				// recorded as that change.
				DoAddFromEvent(_subSenders.Last(), _subEventArgs.Last());
				return;
			}

			if (e is NotifyCollectionChangedEventArgs)
			{
				NotifyCollectionChangedEventArgs typedArgs = e as NotifyCollectionChangedEventArgs;

				CollectionChangedAction previousAction = GetActionFromTheEnd<CollectionChangedAction>();
				if (previousAction != null && previousAction.MergeFrom(sender, typedArgs))
					return;

				string actionName = string.Empty;

				// Outside a transaction the name is guessed from the sender chain and may be null.
				if (_transaction != null)
					actionName = _transaction.Name;
				else
					actionName = GetChangedPropertyName();

				Add(new CollectionChangedAction(actionName, sender, typedArgs));
			}
		}

		/// <summary>
		/// Returns action that has been added to the undo stack but is not action now, by it's number from the end. 
		/// If current transaction exists - this action will be a part of it.
		/// </summary>
		/// <param name="offset">Default is 0 - last action, 1 - pre last, etc.</param>
		/// <returns></returns>
		private T GetActionFromTheEnd<T>(int offset = 0) where T : class, IAction
		{
			// Inside a transaction only the transaction's actions are searched, so merging never
			// reaches committed entries.
			if (_transaction != null)
				return _transaction.GetActionFromTheEnd<T>(0);

			// After an undo the newest entry is no longer the latest change, so nothing merges into
			// it and the new change clears the redo stack.
			if (offset >= _undoStack.Count || _redoStack.Count > 0)
				return default(T);

			// Offset 0 is the newest entry; the cast yields null when the entry is of another
			// type.
			return _undoStack.ElementAt(offset) as T;
		}
	}

	public partial class ActionStack
	{
		private class FooDisposable : IDisposable
		{
			public void Dispose()
			{}
		}

		private class SuppressHelper : IDisposable
		{
			private readonly ActionStack _actionStack;
			private int _suppressCounter;

			public SuppressHelper(ActionStack actionStack)
			{
				_actionStack = actionStack;
			}

			public void Increment()
			{
				_suppressCounter++;
			}
			
			public void Dispose()
			{
				// Extra Dispose calls never push the counter below zero. Each call that finds it
				// at zero raises IsSuppresed again.
				if (_suppressCounter > 0)
					_suppressCounter--;

				if (_suppressCounter == 0)
					_actionStack.OnPropertyChanged("IsSuppresed");
			}

			public bool IsSuppressing => _suppressCounter > 0;
		}

		public class NewTransactionRecord : IDisposable
		{
			private ActionStack _actionStack;

			public NewTransactionRecord(ActionStack actionStack, Transaction transaction, bool endTransactionOnDispose)
			{
				_actionStack = actionStack;
				EndTransactionOnDispose = endTransactionOnDispose;
				Transaction = transaction;
			}

			public Transaction Transaction { get; }

			public bool EndTransactionOnDispose { get; }

			public void Dispose()
			{
				// Dispose and Discard act once; after either, the record does nothing.
				if (_actionStack == null) 
					return;
				
				if (EndTransactionOnDispose)
				{
					_actionStack.EndTransaction();
				}

				_actionStack = null;
			}

			/// <summary>
			/// Cancels transaction. Transaction must have not been
			/// commited yet. Important - to abort the transaction after
			/// EndTransaction has been called - call Undo.
			/// </summary>
			public void Discard()
			{
				if (_actionStack == null)
					return;

				_actionStack.DiscardCurrentTransaction();
				_actionStack = null;
			}
		}

		public class ResumedTransactionRecord : IDisposable
		{
			private ActionStack _actionStack;

			public ResumedTransactionRecord(ActionStack actionStack, Transaction transaction, Transaction previousTransaction)
			{
				_actionStack = actionStack;
				PreviousTransaction = previousTransaction;
				Transaction = transaction;
			}
			
			public Transaction Transaction { get; }

			public Transaction PreviousTransaction { get; }
			
			public void Dispose()
			{
				if (_actionStack == null)
					return;

				// Cleared first so ResumeTransaction starts with no open transaction. With no
				// previous transaction, none stays open.
				_actionStack._transaction = null;
				if (PreviousTransaction != null)
					_actionStack.ResumeTransaction(PreviousTransaction);

				_actionStack = null;
			}
		}
	}
}
