/*
 * Core entity contract with an id, a name, a runtime id and a ticker. It takes Tick calls and is
 * disposable. It exposes separate willDispose and isDisposed flags alongside MarkWillDispose.
 */
using System;
using System.Runtime.Remoting;
using System.Security.Policy;
using pure.ticker;
using pure.utils.mathTools;

namespace pure.stateMachine
{
    public interface IEntity : ITicker, IDisposable
    {
        long id { get; }

        string name { get; set; }
        
        int runtimeId { get; set; }
        
        IEntityTicker ticker { get; set; }

        void Initialize();

        bool isDisposed { get; }
        
        bool willDispose { get; }

        void MarkWillDispose();
    }
    
    
}
