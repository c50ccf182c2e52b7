// Stand-in for the GameSparks client SDK: GSEnumerable, the list type of leaderboard entries.
using System.Collections;
using System.Collections.Generic;

namespace GameSparks.Core
{
    public class GSEnumerable<T> : IEnumerable<T>
    {
        private readonly List<T> items;

        internal GSEnumerable(List<T> items)
        {
            this.items = items;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return items.GetEnumerator();
        }
    }
}
