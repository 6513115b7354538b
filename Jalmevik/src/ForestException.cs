/*
 * Adds nothing to Exception, so it can only be thrown without a message.
 */
using System;

namespace Jalmevik
{
    public class ForestException : Exception
    {
    }
}
