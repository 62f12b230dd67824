<%@ WebHandler Language="C#" Class="LanraVex.Modules.LanraVexGallery.Tags.Services.GetTagsList" %>
