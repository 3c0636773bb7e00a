/*
 * Stages a configuration update passes through, from sending to completion, plus failure and
 * timeout outcomes.
 */
using com.zalrenex.welrilio.model;
using System.CodeDom.Compiler;
using Microsoft.CSharp;
using System.Net.Sockets;
using System.Threading;
using com.zalrenex.binary;

namespace com.zalrenex.welrilio.remote
{
    public enum ConfigUpdateStatus
    {
        Sent,
        Uploaded,
        Downloaded,
        Started,
        Completed,
        Failed,
        Timeout
    }

}
