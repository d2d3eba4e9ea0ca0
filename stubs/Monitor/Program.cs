/*
 * Stand-in for the print engine's Monitor process: it only stays alive until it is killed, so that
 * the gateway finds a process named Monitor, watches it and restarts it when it is gone.
 */
using System.Threading;

Thread.Sleep(Timeout.Infinite);
