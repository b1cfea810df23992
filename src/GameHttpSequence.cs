/*
 * Chains HTTP calls so that each one starts only after the previous one succeeds. Run invokes the
 * first callback. InvokeNext appends itself to each returned handle's onSuccess, except on the
 * last handle, which gets the sequence's onSuccess. Every handle also gets the sequence's
 * onFailure.
 */
using GameMessages;
using System;
using System.Collections.Generic;
using SequenceCallback = GameHttpSequence.SequenceCallback;

public class GameHttpSequence {
    public delegate HttpAsyncCallback SequenceCallback();

    List<SequenceCallback> delegates = new List<SequenceCallback>();
    public void Add(SequenceCallback cb) {
        delegates.Add(cb);
    }

    HttpAsyncCallback sequence;
    int index;
    public HttpAsyncCallback Run(Delegates.VoidCallback onSuccess = null, Delegates.VoidCallback onFailure = null) {
        sequence = new HttpAsyncCallback();
        sequence.onSuccess = onSuccess;
        sequence.onFailure = onFailure;
        index = 0;
        InvokeNext();
        return sequence;
    }

    void InvokeNext() {
        if(index < delegates.Count) {
            var item = delegates[index].Invoke();
            // Appended after the handle's own onSuccess; this works because Send only queues, so
            // the handle is wired before its response arrives. With no callbacks added, neither
            // sequence callback fires.
            item.onSuccess = item.onSuccess + (index == delegates.Count - 1 ? sequence.onSuccess : (Delegates.VoidCallback)InvokeNext);
            item.onFailure += sequence.onFailure;
            ++index;
        }
    }
}
