/*
 * Requests a time value that is handed back as a long through a callback.
 */
using System;

namespace pure.ticker {
    public interface IServerRequestor {
        void RequestTime(Action<long> callBack);
    }
}
