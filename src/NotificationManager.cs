using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Local notes for the device to show while the game is closed. The device side is not here, so
/// scheduling only keeps the note and logs it.
/// </summary>
public static class NotificationManager
{
    private class PushNote
    {
        public string Text;
        public DateTime Time;
    }

    private static List<PushNote> notes = new List<PushNote>();

    /// <summary>
    /// Drops the notes whose time has passed; the device has shown them.
    /// </summary>
    public static void RefreshNotes()
    {
        notes.RemoveAll(n => n.Time <= DateTime.UtcNow);
    }

    /// <summary>
    /// Schedules a note minutesFromNow minutes ahead. Notes with the same text are one note on the
    /// device, so only the earliest time is kept.
    /// </summary>
    public static void RegisterPushNote(string text, int minutesFromNow)
    {
        DateTime time = DateTime.UtcNow.AddMinutes(minutesFromNow);

        PushNote note = notes.Find(n => n.Text == text);
        if (note != null)
        {
            if (note.Time <= time)
                return;

            note.Time = time;
        }
        else
        {
            notes.Add(new PushNote { Text = text, Time = time });
        }

        Debug.Log(string.Format("Push note in {0} min: {1}", minutesFromNow, text));
    }
}
