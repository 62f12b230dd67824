<%@ WebHandler Language="C#" Class="DotNetNuke.Services.Install.JobsHandler" %>
