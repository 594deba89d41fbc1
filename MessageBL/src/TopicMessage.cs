/*
 * Holds one hot-topics entry as seven string properties, each a plain get/set over its own field;
 * GetTopicMessages fills one per accepted feed item.
 */
namespace MessageBL
{
    /// <summary>
    /// Being a struct, a TopicMessage is copied on assignment, so adding it to a list stores a copy
    /// and later changes to the local do not reach the list.
    /// </summary>
    public struct TopicMessage
    {
        private string id;
        public string ID
        {
            get { return id; }
            set { id = value; }
        }
        private string datePost;
        public string DatePost
        {
            get { return datePost; }
            set { datePost = value; }
        }
        private string priority;
        public string Priority
        {
            get { return priority; }
            set { priority = value; }
        }
        private string iconURL;
        public string IconURL
        {
            get { return iconURL; }
            set { iconURL = value; }
        }
        private string title;
        public string Title
        {
            get { return title; }
            set { title = value; }
        }
        private string desciption;
        public string Desciption
        {
            get { return desciption; }
            set { desciption = value; }
        }
        private string url;
        public string URL
        {
            get { return url; }
            set { url = value; }
        }

    }
}
