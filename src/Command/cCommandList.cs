/*
 * Each member holds the lock only for its own call, so two calls in a row are not atomic. Another
 * thread may add between Count and GetFirstAndRemove, and GetFirstAndRemove returns null on an
 * empty queue. Commands leave from index 0, and Insert can put one ahead of those waiting.
 * IsTxFrame matches on the three cid bytes alone, whatever the CommandName.
 */
using System.Collections.Generic;

namespace TorsaRen.Command
{
    /// <summary>
    /// The queue of commands: the caller's thread adds to it while Dralerix's worker thread takes from it.
    /// </summary>
    public class cCommandList
    {
        private List<cCommand> _list = new List<cCommand>();

        public int Count { get { lock (_list) return _list.Count; } }

        public void Add(cCommand Command) { lock (_list) _list.Add(Command); }

        public void Insert(int Index, cCommand Command) { lock (_list) _list.Insert(Index, Command); }

        public void Clear() { lock (_list) _list.Clear(); }

        public cCommand GetFirstAndRemove()
        {
            lock (_list)
            {
                if (_list.Count == 0) return null;
                cCommand cmd = _list[0];
                _list.RemoveAt(0);
                return cmd;
            }
        }

        public bool IsTxFrame(byte Cmd1, byte Cmd2, byte Cmd3)
        {
            lock (_list) return _list.Exists(c => c.Cmd1 == Cmd1 && c.Cmd2 == Cmd2 && c.Cmd3 == Cmd3);
        }
    }
}
