/*
 * A list of disposables that disposes each one, in list order, when disposed itself.
 */
using System;
using System.Collections.Generic;

namespace TALDANIA
{
    public class DisposeBag : List<IDisposable>, IDisposable
    {
        public void Dispose()
        {
            this.ForEach(obj => obj.Dispose());
        }
    }
}
