using System.Collections.Generic;
using System.Linq;

namespace SelroLia.DOCs.ProjectManagement
{
    /// <summary>
    /// Класс "Местоположения".
    /// </summary>
    public class LocationDifference<TItem, TLocation> where TItem : System.IEquatable<TItem> where TLocation : class, System.IEquatable<TLocation>
    {
        /// <summary>
        /// These lists are also what AbsentInMain, AbsentInSlave and Moved return, so the next
        /// CheckDifference call resets any result a caller still holds.
        /// </summary>
        private List<TItem> _absentInMain;
        private List<TItem> _absentInSlave;
        private List<TItem> _moved;

        /// <summary>
        /// Initializes a new instance of the <see cref="LocationDifference{TItem, TLocation}"/> class.
        /// </summary>
        public LocationDifference()
        {
            _absentInMain = new List<TItem>();
            _absentInSlave = new List<TItem>();
            _moved = new List<TItem>();
        }

        /// <summary>
        /// Gets or sets the target item storage.
        /// </summary>
        public IItemStorage<TItem, TLocation> Storage_Target { get; set; }

        /// <summary>
        /// Gets or sets the source item storage.
        /// </summary>
        public IItemStorage<TItem, TLocation> Storage_Source { get; set; }


        /// <summary>
        /// Gets a list of elements that are absent in the main project.
        /// </summary>
        public IEnumerable<TItem> AbsentInMain => _absentInMain;

        /// <summary>
        /// Gets a list of elements that are absent in the slave project.
        /// </summary>
        public IEnumerable<TItem> AbsentInSlave => _absentInSlave;

        /// <summary>
        /// Gets a list of elements that have been moved in the slave project.
        /// </summary>
        public IEnumerable<TItem> Moved => _moved;


        /// <summary>
        /// Checks for differences.
        /// </summary>
        /// <returns>Returns true if any differences are found; otherwise, false.</returns>
        public bool CheckDifference()
        {
            // Clearing first makes each call report only the current comparison, with nothing left
            // over from earlier calls.
            _absentInMain.Clear();
            _absentInSlave.Clear();
            _moved.Clear();

            // A null storage counts as empty, so the branches below never touch a storage that is
            // null.
            bool isMainEmpty = true;
            if (Storage_Target != null && Storage_Target.Count() > 0)
            {
                isMainEmpty = false;
            }

            bool isSlaveEmpty = true;
            if (Storage_Source != null && Storage_Source.Count() > 0)
            {
                isSlaveEmpty = false;
            }

            // When both storages are empty no branch runs, all lists stay empty and the method
            // returns false.
            if (isMainEmpty && !isSlaveEmpty)
            {
                foreach (TItem item in Storage_Source)
                {
                    _absentInMain.Add(item);
                }
            }

            else if (!isMainEmpty && isSlaveEmpty)
            {
                foreach (TItem item in Storage_Target)
                {
                    _absentInSlave.Add(item);
                }
            }

            else if (!isMainEmpty && !isSlaveEmpty)
            {
                // Source items with no location in the target go to AbsentInMain. Items found in
                // both with unequal locations go to Moved.
                foreach (TItem item in Storage_Source)
                {
                    var location = Storage_Target.GetLocation(item);

                    if (location == null)
                    {
                        _absentInMain.Add(item);
                    }

                    else
                    {
                        var projectElement = Storage_Source.GetLocation(item);

                        // Equals is called on the target location because that one is known not to
                        // be null here.
                        if (!location.Equals(projectElement))
                        {
                            _moved.Add(item);
                        }
                    }
                }

                // This pass only collects target items missing from the source. Moved items were
                // found in the first pass, so none is added twice. A duplicate item is added once
                // per occurrence.
                foreach (TItem item in Storage_Target)
                {
                    var location = Storage_Source.GetLocation(item);

                    if (location == null)
                    {
                        _absentInSlave.Add(item);
                    }
                }
            }

            // Returns true if any of the three lists has an entry, for example one moved item and
            // nothing absent.
            return _absentInMain.Count > 0 || _absentInSlave.Count > 0 || _moved.Count > 0;
        }
        
    }
}
