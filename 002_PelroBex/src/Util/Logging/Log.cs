/*
 * Holds one log record as a Cacheable, so the Cache can store it by Id and drop it when a
 * Relationship reports a different Modified time.
 */
using System;

namespace PelroBex.Util.Logging {
    /// <summary>
    /// The caching code reads only Id and Modified; the other properties are plain storage.
    /// </summary>
    public class Log : PelroBex.Util.Cache.Cacheable {
        protected long mId;
        protected DateTime mModified;
        protected LoggedAction mAction;
        protected string mObjectType;
        protected long mObjectId;
        protected DateTime mCreated;
        protected long mUserId;
        protected string mSerialisedNewObject;
        protected string mSerialisedOldObject;
        protected string mFilename;
        protected string mRawQuery;

        /// <summary>
        /// Copies every argument into its field as given, with no checks, so null strings and a
        /// zero Id stay as passed.
        /// </summary>
        public Log(long id, DateTime modified, LoggedAction action, string objectType, long objectId, DateTime created, long userId, string serialisedNewObject, string serialisedOldObject, string filename, string rawQuery) {
            mId = id;
            mModified = modified;
            mAction = action;
            mObjectType = objectType;
            mFilename = filename;
            mObjectId = objectId;
            mCreated = created;
            mUserId = userId;
            mSerialisedNewObject = serialisedNewObject;
            mSerialisedOldObject = serialisedOldObject;
            mRawQuery = rawQuery;
        }

        /// <summary>
        /// Cache stores, finds and unloads entries by the Id read at the time of each call, so
        /// changing Id on a Log already loaded leaves its entry under the old key.
        /// </summary>
        public long Id {
            get { return mId; }
            set { mId = value; }
        }

        /// <summary>
        /// FeedRelationshipClue compares these ticks with the Relationship's Modified value for the
        /// same Id, and unloads the cached Log when they differ.
        /// </summary>
        public DateTime Modified {
            get { return mModified; }
            set { mModified = value; }
        }

        public LoggedAction Action {
            get { return mAction; }
            set { mAction = value; }
        }

        public string ObjectType {
            get { return mObjectType; }
            set { mObjectType = value; }
        }

        public long ObjectId {
            get { return mObjectId; }
            set { mObjectId = value; }
        }

        public DateTime Created {
            get { return mCreated; }
            set { mCreated = value; }
        }

        public long UserId {
            get { return mUserId; }
            set { mUserId = value; }
        }

        public string SerialisedNewObject {
            get { return mSerialisedNewObject; }
            set { mSerialisedNewObject = value; }
        }

        public string SerialisedOldObject {
            get { return mSerialisedOldObject; }
            set { mSerialisedOldObject = value; }
        }

        public string Filename {
            get { return mFilename; }
            set { mFilename = value; }
        }

        public string RawQuery {
            get { return mRawQuery; }
            set { mRawQuery = value; }
        }
    }
}
