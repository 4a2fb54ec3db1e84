/*
 * Defines an exception quoting a failed update query inside a fixed message that also states the
 * transaction was rolled back.
 */
using System;

namespace Tortalor.Aquilon2.Core
{
    public class UpdateFailedException : Exception
    {
        private const string MessagePattern = "Update query \"{0}\" was failed. Transaction was rolledback.";
        public UpdateFailedException(string query)
            : base(string.Format(MessagePattern, query))
        {

        }
	 }
}
