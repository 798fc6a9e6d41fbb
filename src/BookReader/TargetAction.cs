/*
 * Parses a target's action string of the form type:payload, where the payload is a '|'-separated
 * list of clips written as path>start-end. The constructor picks the ActionType from the text
 * before the first colon and keeps the rest as ActionContent. Details splits that rest on first
 * access and builds one ActionDetail per clip, holding its path and optional start and end times.
 */
using System;
using BookReader.POJO;
using UnityEngine;

namespace BookReader
{
    public class TargetAction
    {
        public TargetAction(string content)
        {
            _content = content;
            if (!string.IsNullOrEmpty(content))
            {
                // Splitting into at most two parts keeps any later colons in the payload, so
                // "audio:a:b" gives type "audio" and payload "a:b".
                var contextArray = content.Split(new char[] { ':' }, 2);
                if (contextArray.Length < 2)
                {
                    // Content without a colon leaves Type at none and ActionContent null.
                    return;
                }
                var typeName = contextArray[0];
                _actionContent = contextArray[1];
                // An unknown prefix leaves Type at none, while ActionContent still holds the
                // payload.
                switch (typeName){
                    case "audio":
                        Type = ActionType.audio;
                        break;
                     case "video":
                        Type = ActionType.video;
                        break;
                    case "audio_all_local":
                        Type = ActionType.audio_all_local;
                        break;
                    case "audio_all_network":
                        Type = ActionType.audio_all_network;
                        break;
                }
                                
            }
        }

        private string _content;

        public string Content
        {
            get
            {
                return _content;
            }
        }

        public enum ActionType
        {
            none,
            audio,
            video,
            audio_all_local,
            audio_all_network
        }

        public ActionType Type;

        private string _actionContent;

        public string ActionContent
        {
            get{ return _actionContent; }
        }
            
        public class ActionDetail
        {
            /// <summary>
            /// With no '&gt;' only the path is set, and Start and End stay -1. "clip.mp3&gt;2.5-10"
            /// gives Start 2.5 and End 10. "clip.mp3&gt;2.5" falls back to End -1, and an
            /// unparsable start falls back to 0.
            /// </summary>
            public ActionDetail(string content)
            {
                var contextArray = content.Split('>');
                _path = contextArray[0];

                if (contextArray.Length>1) {
                    
                    var range = contextArray[1].Split('-');
                    try
                    {
                        _start = float.Parse(range[0], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        _start = 0f;
                    }
                    try{
                        _end = float.Parse(range[1], System.Globalization.CultureInfo.InvariantCulture);
                    }catch{
                        _end = -1f;
                    } 
                }
            }

            string _path;
            public string Path { 
                get {
                    return _path;
                }
            }

            /// <summary>
            /// -1 marks an unset time, and the constructor replaces it only when a '&gt;' range is
            /// present.
            /// </summary>
            private float _start = -1f;
            public float Start {
                get {
                    return _start;
                }
            }

            private float _end = -1f;
            public float End {
                get {
                    return _end;
                }
            }
        }

        private TargetAction.ActionDetail[] _deatils;

        public TargetAction.ActionDetail[] Details {
            get
            {
                if (_deatils == null)
                {
                    // Requires ActionContent to be set, which needs content containing a colon.
                    // "audio:a.mp3|b.mp3>1-4" gives two details, the second playing from 1 to 4.
                    // The array is built once and reused on later reads.
                    var detailsArray = _actionContent.Split('|');
                    _deatils = new TargetAction.ActionDetail[detailsArray.Length];
                    for (var i = 0; i<detailsArray.Length; i++)
                    {
                        _deatils[i] = new TargetAction.ActionDetail(detailsArray[i]);    
                    }
                }
                return _deatils;
            }
        }

    }
}
