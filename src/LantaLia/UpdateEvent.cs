/*
 * Event argument type that carries no data beyond EventArgs.
 */
using System;

namespace LantaLia
{
    class UpdateEvent : EventArgs
    {
        public UpdateEvent() : base() { }
    }
}
