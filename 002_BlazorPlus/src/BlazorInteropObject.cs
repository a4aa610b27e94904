/*
 * Lets .NET run arbitrary script in the browser and receive calls back from it. The first Eval
 * creates a DotNetObjectReference to this component and queues it with the session for disposal.
 * Each Eval then sends the script, its arguments and that reference through one fixed wrapper
 * script. The script calls this.ClientEvent(cmd, args) to reach
 * _BlazorInteropObject_OnClientEvent, which raises ClientEvent and then ClientEventAsync.
 * Disposing releases the reference.
 */
using System;
using Microsoft.JSInterop;
using static Microsoft.JSInterop.JSRuntime;
using Microsoft.AspNetCore.Components;
using System.Threading.Tasks;

namespace BlazorPlus
{
    public sealed class BlazorInteropObject : ComponentBase ,IDisposable
    {
        #region public BlazorSession Session { get; set; }
        private BlazorSession _mSession;
        [Inject]
        public BlazorSession Session
        {
            get { return _mSession; }
            set { _mSession = value; }
        }
        #endregion
        DualLinkedNode<IDisposable> _mDisposableNode;
        #region public event EventHandler<BlazorPlusEventArgs> ClientEvent
        EventHandler<BlazorPlusEventArgs> _mClientEvent;
        public event EventHandler<BlazorPlusEventArgs> ClientEvent
        {
            add => _mClientEvent += value;
            remove => _mClientEvent -= value;
        }
        #endregion
        #region public event Func<BlazorPlusEventArgs, Task> ClientEventAsync
        Func<BlazorPlusEventArgs, Task> _mClientEventAsync;
        public event Func<BlazorPlusEventArgs, Task> ClientEventAsync
        {
            add => _mClientEventAsync += value;
            remove => _mClientEventAsync -= value;
        }
        #endregion
        #region public Task _BlazorInteropObject_OnClientEvent(string cmd, object[] args)
        [JSInvokable]
        public async Task _BlazorInteropObject_OnClientEvent(string cmd, object[] args)
        {
            if (_mClientEvent != null)
            {
                _mClientEvent(this, new BlazorPlusEventArgs { Name = cmd, Arguments = args });
            }
            if (_mClientEventAsync != null)
            {
                await _mClientEventAsync(new BlazorPlusEventArgs { Name = cmd, Arguments = args });
            }
        }
        #endregion
        #region public void Eval(string code, params object[] args)
        public void Eval(string code, params object[] args)
        {
            // Created on first use and reused by later calls, so one reference serves every Eval
            // until it is released.
            if (_mDisposableNode == null)
            {
                _mDisposableNode = Session.QueueDisposable(DotNetObjectReference.Create(this));
            }
            // The wrapper compiles code with new Function and applies it with obj as this and args
            // as its arguments, which is how the code reaches .NET through this.ClientEvent. Any
            // exception is caught and logged to the browser console, not returned to .NET.
            Session.EvalCodeCache(@"
try
{
var self=arguments[0];
var mthd=arguments[1];
var obj={ClientEvent:async function(cmd,args){
	return await self.invokeMethodAsync(mthd,cmd,args);
}}
var code=arguments[2];
var args=arguments[3];
var func=new Function('',code);
func.apply(obj,args);
}
catch(x)
{
	console.error(x);
}
", _mDisposableNode.Value, nameof(_BlazorInteropObject_OnClientEvent),code,args);
        }
        #endregion
        private void _Release()
        {
            if (_mDisposableNode == null)
            {
                return;
            }
            _mDisposableNode.Value.Dispose();
            Session.RemoveDisposable(_mDisposableNode);
            // Cleared so a second Dispose returns early and a later Eval creates a fresh
            // reference.
            _mDisposableNode = null;
        }
        void IDisposable.Dispose()
        {
            _Release();
        }
    }
}
