/*
 * Mirrors the task part of the status stream. UpdateFromPb copies each field the EmcStatusTask
 * message carries, sets Ready, then raises one event per changed group. Exec state, task mode,
 * task state and file are compared first and raise their events only on a real change. The
 * remaining fields (input timeout, optional stop, read line, task paused, total lines) are copied
 * whenever present and raise ActiveChanged even when their values are unchanged.
 */
using System;
using Bellefen.ProtocolBuffers;
using Bellefen.Service;

namespace Bellefen.Core
{
    public class TaskStatusTopic : StatusTopicBase
    {
        public event EventHandler ExecStateChanged;
        public event EventHandler TaskModeChanged;
        public event EventHandler TaskStateChanged;
        public event EventHandler FileChanged;
        public event EventHandler ActiveChanged;

        public override string Type => "task";
        public TaskState TaskState { get; internal set; }
        public TaskMode TaskMode { get; internal set; }
        public TaskExecState ExecState { get; internal set; }
        public string File { get; internal set; }
        public bool InputTimeout { get; internal set; }
        public bool OptionalStop { get; internal set; }
        public int ReadLine { get; internal set; }
        public int TaskPaused { get; internal set; }
        public int TotalLines { get; internal set; }

        /// <summary>
        /// Events fire only after all fields are stored, in the order ActiveChanged,
        /// ExecStateChanged, TaskModeChanged, TaskStateChanged, FileChanged. Each fires at most
        /// once per call, with null EventArgs.
        /// </summary>
        internal void UpdateFromPb(EmcStatusTask t)
        {
            var active = false;
            var exec = false;
            var mode = false;
            var state = false;
            var file = false;
            
            // The message enum is mapped through StatusEnumMaps first, and the comparison is made
            // on the client value.
            if(t.ShouldSerializeExecState())
            {
                var e = StatusEnumMaps.MapFromPbEnum(t.ExecState);
                if (e != ExecState)
                {
                    ExecState = e;
                    exec = true;
                }
            }
            // Strings are compared by value; a null stored File differs from any non-null incoming
            // name, so the first file received raises FileChanged.
            if(t.ShouldSerializeFile() && File != t.File)
            {
                File = t.File;
                file = true;
            }
            if(t.ShouldSerializeTaskMode())
            {
                var tm = StatusEnumMaps.MapFromPbEnum(t.TaskMode);
                if (TaskMode != tm)
                {
                    TaskMode = tm;
                    mode = true;
                }
            }
            if (t.ShouldSerializeTaskState())
            {
                var ts = StatusEnumMaps.MapFromPbEnum(t.TaskState);
                if (ts != TaskState)
                {
                    TaskState = ts;
                    state = true;
                }
            }
            // No comparison is made here: presence alone sets active, so a message that repeats
            // the same read line still raises ActiveChanged.
            if (t.ShouldSerializeInputTimeout())
            {
                active = true;
                InputTimeout = t.InputTimeout;
            }
            if (t.ShouldSerializeOptionalStop())
            {
                active = true;
                OptionalStop = t.OptionalStop;
            }
            if (t.ShouldSerializeReadLine())
            {
                active = true;
                ReadLine = t.ReadLine;
            }
            if (t.ShouldSerializeTaskPaused())
            {
                active = true;
                TaskPaused = t.TaskPaused;
            }
            if (t.ShouldSerializeTotalLines())
            {
                active = true;
                TotalLines = t.TotalLines;
            }
            // Set before any event is raised so that handlers see Ready as true.
            Ready = true;
            if(active)
                ActiveChanged?.Invoke(this, null);
            if(exec)
                ExecStateChanged?.Invoke(this, null);
            if(mode)
                TaskModeChanged?.Invoke(this, null);
            if(state)
                TaskStateChanged?.Invoke(this, null);
            if(file)
                FileChanged?.Invoke(this, null);
        }
    }
}
