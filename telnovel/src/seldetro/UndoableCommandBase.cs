/*
 * A single global UndoManager keeps executed commands on an undo stack and undone ones on a redo
 * stack, plus a newest-first ObservableCollection for display. Commands derive from
 * UndoableCommandBase and override Execute and UnExecute. InsertUndoableCommandAndExecute runs a
 * command, then records it and discards the redo history. Lock marks the newest command as a floor
 * that Undo stops at and that blocks Clear. Unlock trims the history back to that floor, dropping
 * later commands without undoing them. Change notifications for IsUndoable, IsRedoable and each
 * command's IsInUndoStack keep bound views in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

namespace seldetro
{
    public abstract class UndoableCommandBase : INotifyPropertyChanged
    {
        private string name;

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        #region Properties
        public string Name
        {
            get { return name; }
            protected set { name = value; }
        }
        #endregion Properties

        #region Methods
        /// <summary>
        /// Both base versions throw NotImplementedException, so a command that omits an override
        /// fails when it is run or undone.
        /// </summary>
        public virtual void Execute() { throw new NotImplementedException(); }

        public virtual void UnExecute() { throw new NotImplementedException(); }

        /// <summary>
        /// Searches the whole undo stack on every read.
        /// </summary>
        public bool IsInUndoStack { get { return UndoManager.TheManager.IsInUndoStack(this); } }
        #endregion Methods
    }

    #region Undo framework

    public class UndoManager : INotifyPropertyChanged
    {
        #region Singleton instance
        public static UndoManager TheManager;

        static UndoManager() { TheManager = new UndoManager(); }
        #endregion Singleton instance

        #region Locked
        /// <summary>
        /// Holds the newest command at the time of Lock, or null if the history was empty then.
        /// </summary>
        private UndoableCommandBase _lockcommand = null;

        private bool _islocked = false;
        #endregion Locked

        #region Fields

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(info));
        }

        Stack<UndoableCommandBase> _Undocommands = new Stack<UndoableCommandBase>();

        Stack<UndoableCommandBase> _Redocommands = new Stack<UndoableCommandBase>();

        /// <summary>
        /// Index 0 is the most recently inserted command. Undone commands stay in this list until
        /// the next insert removes them, so it shows redo entries as well as undo entries.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<UndoableCommandBase> commands = new System.Collections.ObjectModel.ObservableCollection<UndoableCommandBase>();
        #endregion Fields

        #region Constructor
        public UndoManager() { }
        #endregion Constructor

        #region Properties

        public System.Collections.ObjectModel.ObservableCollection<UndoableCommandBase> Commands
        {
            get { return commands; }
        }

        public int RedoStackCount { get { return _Redocommands.Count; } }
        #endregion Properties

        #region Methods

        public void Clear()
        {
            if (_lockcommand == null) // if undo stack not being locked
            {
                _Undocommands.Clear();
                _Redocommands.Clear();
                commands.Clear();
                NotifyPropertyChanged("IsUndoable");
                NotifyPropertyChanged("IsRedoable");
            }
        }

        public bool IsInUndoStack(UndoableCommandBase command)
        {
            if (command == null)
                return false;

            if (_Undocommands.Contains(command))
                return true;
            else return false;
        }

        public void Redo(int levels)
        {
            // Levels beyond what the redo stack holds are ignored. For example, Redo(3) with one
            // entry redoes only that one.
            for (int i = 1; i <= levels; i++)
            {
                if (_Redocommands.Count != 0)
                {
                    UndoableCommandBase command = _Redocommands.Pop();
                    command.Execute();
                    _Undocommands.Push(command);
                    // Raised after the push, so the command's IsInUndoStack reads true.
                    command.NotifyPropertyChanged("IsInUndoStack");
                }
            }

            NotifyPropertyChanged("IsUndoable");
            NotifyPropertyChanged("IsRedoable");
        }

        public void Undo(int levels)
        {
            for (int i = 1; i <= levels; i++)
            {
                if (_Undocommands.Count != 0)
                {
                    // Stops at the lock floor: the locked command stays on the stack, and any
                    // remaining levels see the same top and do nothing.
                    if (_lockcommand == null || _Undocommands.Peek() != _lockcommand) // if not locked or not reach lockpoint
                    {
                        UndoableCommandBase command = _Undocommands.Pop();
                        // Raised after the pop, so IsInUndoStack already reads false when
                        // UnExecute runs.
                        command.NotifyPropertyChanged("IsInUndoStack");
                        command.UnExecute();
                        _Redocommands.Push(command);
                    }
                }    
            }

            NotifyPropertyChanged("IsUndoable");
            NotifyPropertyChanged("IsRedoable");
        }

        //调用方确保不要重复Insert相同的Command
        /// <summary> 在Undo/Redo堆栈中插入命令，并执行命令 </summary>
        public static void InsertUndoableCommandAndExecute(UndoableCommandBase command)
        {
            if (TheManager == null) return;
            // Executes before recording, so a command whose Execute throws is never recorded.
            command.Execute();
            TheManager.InsertUndoableCommand(command);
        }

        public void InsertUndoableCommand(UndoableCommandBase command)
        {
            _Undocommands.Push(command);

            // Undone commands are removed from the display list before the redo stack is cleared,
            // because this loop needs the stack's contents.
            foreach (UndoableCommandBase item in _Redocommands)
            {
                commands.Remove(item);
            }
            commands.Insert(0, command);
            _Redocommands.Clear();
            command.NotifyPropertyChanged("IsInUndoStack");
            NotifyPropertyChanged("IsUndoable");
            NotifyPropertyChanged("IsRedoable");
        }

        public bool IsUndoable { get { return _Undocommands.Count != 0; } }

        public bool IsRedoable { get { return _Redocommands.Count != 0; } }

        void _Lock()
        {
            if (!_islocked)
            {
                // After some undos, Commands[0] may be an undone command that sits on the redo
                // stack rather than the undo stack.
                _lockcommand = (Commands.Count > 0) ? Commands[0] : null;
                _islocked = true;
            }
        }

        void _Unlock()
        {
            if (_islocked)
            {
                if (_lockcommand == null)
                {
                    // The lock was taken with an empty history, so everything recorded since then
                    // is dropped.
                    _Undocommands.Clear();
                    _Redocommands.Clear();
                    Commands.Clear();
                }
                else
                {
                    int i;
                    if ((i = Commands.IndexOf(_lockcommand)) >= 0)
                    {
                        // For example, if Commands holds C, B, A with A locked at index 2, two
                        // RemoveAt(0) calls drop C and B.
                        for (int j = 0; j < i; j++)
                            Commands.RemoveAt(0);
                        _Redocommands.Clear();

                        // Pops newer commands until the locked one is on top; they are discarded,
                        // not unexecuted. The Contains check stops the loop from running off an
                        // empty stack when the locked command was undone.
                        if (_Undocommands.Contains(_lockcommand))
                        {
                            while (_Undocommands.Peek() != _lockcommand)
                            {
                                _Undocommands.Pop();
                            }
                        }
                    }
                }

                _lockcommand = null;
                _islocked = false;

                NotifyPropertyChanged("IsUndoable");
                NotifyPropertyChanged("IsRedoable");
            }
        }

        public static void Lock()
        {
            if (TheManager != null)
                TheManager._Lock();
        }

        public static void Unlock()
        {
            if (TheManager != null)
                TheManager._Unlock();
        }

        #endregion Methods
    }

    #endregion Undo framework
}
