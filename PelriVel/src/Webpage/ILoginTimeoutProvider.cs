/*
 * Reports the current login timeout and is told of failed and successful logins.
 */
using System;

namespace PelriVel.Webpage
{
    public interface ILoginTimeoutProvider
    {
        TimeSpan GetCurrentTimeout();
        void LoginFail();
        void SuccessfulLogin();
    }
}
