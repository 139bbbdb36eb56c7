/*
 * A contract for types that expose a single RequestClose event to subscribers.
 */
using System;

namespace Shoozla.ViewModel
{
    public interface IRequestCloseViewModel
    {
        event EventHandler RequestClose;    
    }
}
