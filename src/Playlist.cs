/*
 * Keeps an ordered queue of stories in a BehaviorSubject, so every subscriber gets the current
 * list at once and each change after it. It reads from and writes to JSON in the same
 * name-plus-stories shape. Count, Contents, Contains and Head are projections of the subject. The
 * add, remove and move methods return lazy observables: nothing changes until one is subscribed.
 * Each subscription takes the current list once, edits it and publishes it again through OnNext.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace TALDANIA
{
    public class Playlist
    {
        /// <summary>
        /// Starts as an empty list, so Head, Count and the edit methods have a value before any
        /// load.
        /// </summary>
        public BehaviorSubject<IList<Story>> QueuedStories = new BehaviorSubject<IList<Story>>(new List<Story>());
        public String Name = "";

        public static Playlist FromJson(JsonValue playlistJson)
        {
            var name = "";
            var storiesJson = playlistJson as JsonArray;
            // Accepts either a bare array of stories, which leaves the name empty, or an object
            // holding "stories" and "name". A missing "stories" array gives an empty playlist.
            if (storiesJson == null) // we passed in the playlist json, parse it then
            {
                storiesJson = JsonHelper.ValueForKey(playlistJson as JsonObject, "stories") as JsonArray;
                if (storiesJson == null)
                {
                    storiesJson = new JsonArray();
                }
                name = (string)(JsonHelper.ValueForKey(playlistJson as JsonObject, "name") ?? "");

            }
            var stories = new List<Story>();
            foreach (var storyJson in storiesJson)
            {
                var story = Story.FromJson(storyJson as JsonObject);
                stories.Add(story);
            }
            var playlist = new Playlist {
                Name = name,
                QueuedStories = new BehaviorSubject<IList<Story>>(stories) 
            };
            return playlist;
        }

        public JsonValue Json
        {
            get
            {
                // Writes the same object shape that FromJson reads, so the output can be loaded
                // back in.
                var storiesJson = new JsonArray(QueuedStories.Value.Select(story => story.Json));
                var listJson = new List<KeyValuePair<string, JsonValue>>();
                listJson.Add(new KeyValuePair<string, JsonValue>("name", Name));
                listJson.Add(new KeyValuePair<string, JsonValue>("stories", storiesJson));
                var playlistJson = new JsonObject(listJson);
                return playlistJson;
            }

        }

        public IObservable<int> Count()
        {
            return QueuedStories.Select(arg => arg.Count);
        }

        public IObservable<IList<Story>> Contents()
        {
            return QueuedStories;
        }

        public IObservable<bool> Contains(Story story)
        {
            return QueuedStories.Select(stories => stories.Contains(story));
        }

        public IObservable<Story> Head()
        {
            // Gives null for an empty queue. DistinctUntilChanged stops repeats, so subscribers
            // hear only when the first story changes.
            return QueuedStories.Select(queue => {
                if (queue != null && queue.Count > 0)
                {
                    return queue.First();
                }
                else
                {
                    return null;
                }
            }
            ).DistinctUntilChanged();
        }

        public IObservable<bool> AddStory(Story story, int position = -1)
        {
            // Take(1) reads the list once, so subscribing twice repeats the edit. Duplicates are
            // refused and return false without publishing.
            return QueuedStories.Take(1).Select(queued =>
            {
                if (!queued.Contains(story))
                {
                    // An index outside the list, including the default -1, appends. With three
                    // stories, position 5 adds at index 3, while position 1 puts the story second.
                    if (position >= 0 && position < queued.Count)
                    {
                        queued.Insert(position, story);
                    }
                    else
                    {
                        queued.Add(story);
                    }
                    this.QueuedStories.OnNext(queued);
                    return true;
                }
                else
                {
                    return false;
                }

            });
        }

        public IObservable<bool> RemoveAllStories()
        {
            // Publishes a new empty list instead of clearing the current one, and returns false if
            // the list was already empty.
            return QueuedStories.Take(1).Select(queued =>
            {
                if (queued.Count > 0)
                {
                    this.QueuedStories.OnNext(new List<Story>());
                    return true;
                }
                else
                {
                    return false;
                }
            });
        }

        public IObservable<bool> RemoveStory(Story story)
        {
            return QueuedStories.Take(1).Select(queued =>
            {
                if (queued.Contains(story))
                {
                    queued.Remove(story);
                    this.QueuedStories.OnNext(queued);
                    return true;
                }
                else return false;
            });
        }


        public IObservable<bool> RemoveStory(int storyId)
        {
            return QueuedStories.Take(1).Select(queued =>
            {
                // Only the first story with a matching Id is removed.
                var story = queued.FirstOrDefault(queuedStory => queuedStory.Id == storyId);
                if (story != null)
                {
                    queued.Remove(story);
                    this.QueuedStories.OnNext(queued);
                    return true;
                }
                else return false;
            });
        }

        public IObservable<bool> MoveStory(Story story, int toPosition = -1)
        {
            return QueuedStories.Take(1).Select(queued =>
            {
                if (queued.Contains(story))
                {
                    queued.Remove(story);
                    // The index applies after the removal. For [A,B,C], moving A to 1 gives
                    // [B,A,C]. Moving A to 2 appends, since only two remain: [B,C,A].
                    if (toPosition >= 0 && toPosition < queued.Count)
                    {
                        queued.Insert(toPosition, story);
                    }
                    else
                    {
                        queued.Add(story);
                    }
                    this.QueuedStories.OnNext(queued);
                    return true;
                }
                else return false;
            });
        }
    }
}
