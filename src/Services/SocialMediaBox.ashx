<%@ WebHandler Language="C#" Class="LanraVex.Modules.LanraVexGallery.Services.SocialMediaBox" %>
