/*
 * Calls the server's Attachment methods: Create posts the attachment as the JSON body, and GetList
 * sends the parent id and parent type as path segments.
 */
using System.Collections.Generic;

namespace Api.ServiceClient
{
    public class Attachment : ServiceClientBase, Class.Attachment.IAttachmentClient
    {
        public Class.State Create(Class.Attachment iAttachment) { return Call<Class.State>("Create", iAttachment); }
        public List<Class.Attachment> GetList(int id_parent, int id_parent_type) { return Call<List<Class.Attachment>>("GetList", null, id_parent, id_parent_type); }
    }
}
