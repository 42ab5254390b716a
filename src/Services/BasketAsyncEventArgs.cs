/*
 * Completion arguments for asynchronous basket operations: one constructor carries an error,
 * cancel flag and user state, the other carries a resulting basket with no error and no
 * cancellation.
 */
using System.ComponentModel;
using Elvavex.Shop.Models;

namespace Elvavex.Shop.Services
{
    public class BasketAsyncEventArgs : AsyncCompletedEventArgs
    {
        public BasketAsyncEventArgs(Exception error, bool cancelled, object userState) : base(error, cancelled, userState)
        {
        }

        public BasketAsyncEventArgs(Basket basket) : base(null, false, null)
        {
            Basket = basket;
        }

        public Basket Basket { get; set; }

    }
}
