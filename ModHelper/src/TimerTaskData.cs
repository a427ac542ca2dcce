/*
 * Holds a task id, a duration in seconds and an end action; ToString formats these values for
 * logs.
 */
using System;

namespace ModHelper
{
    public class TimerTaskData
    {
        public string id;
        public float durationInSec;
        public Action finishAction;

        public override string ToString()
        {
            return $"id={id}, duration={durationInSec}s";
        }
    }
}
