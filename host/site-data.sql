/* The example host's plain site data, as DNN's installer leaves it on a new site: one portal (PortalID 0,
   home folder Portals/0/) with its aliases, the Home tab, the host (superuser), an administrator and a
   registered user, the Administrators and Registered Users roles, the gallery module installed
   (DesktopModules, ModuleDefinitions) and one instance of it (ModuleID 10) on the Home tab, viewable by
   all users and editable by Administrators. Gallery content is not seeded.
   Run by stubs/DotNetNuke/Host/InstallModule.cs after DNN's and the module's scripts; DNN's tokens; GO batches. */

SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Users] ON
INSERT INTO {databaseOwner}[{objectQualifier}Users] ([UserID], [Username], [FirstName], [LastName], [IsSuperUser], [Email], [DisplayName])
    VALUES (1, 'host', 'SuperUser', 'Account', 1, 'host@example.com', 'SuperUser Account')
INSERT INTO {databaseOwner}[{objectQualifier}Users] ([UserID], [Username], [FirstName], [LastName], [IsSuperUser], [Email], [DisplayName])
    VALUES (2, 'admin', 'Administrator', 'Account', 0, 'admin@example.com', 'Administrator Account')
INSERT INTO {databaseOwner}[{objectQualifier}Users] ([UserID], [Username], [FirstName], [LastName], [IsSuperUser], [Email], [DisplayName])
    VALUES (3, 'user', 'Registered', 'User', 0, 'user@example.com', 'Registered User')
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Users] OFF
GO

SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Portals] ON
INSERT INTO {databaseOwner}[{objectQualifier}Portals] ([PortalID], [PortalName], [Email], [HomeDirectory], [DefaultLanguage], [AdministratorId],
    [AdministratorRoleId], [RegisteredRoleId], [HomeTabId], [UserRegistration])
    VALUES (0, 'My Website', 'admin@example.com', 'Portals/0/', 'en-US', 2, 0, 1, 1, 1)
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Portals] OFF
GO

INSERT INTO {databaseOwner}[{objectQualifier}PortalAlias] ([PortalID], [HTTPAlias], [IsPrimary]) VALUES (0, '127.0.0.1:8080', 1)
INSERT INTO {databaseOwner}[{objectQualifier}PortalAlias] ([PortalID], [HTTPAlias], [IsPrimary]) VALUES (0, '127.0.0.1', 0)
INSERT INTO {databaseOwner}[{objectQualifier}PortalAlias] ([PortalID], [HTTPAlias], [IsPrimary]) VALUES (0, 'localhost', 0)
GO

SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Languages] ON
INSERT INTO {databaseOwner}[{objectQualifier}Languages] ([LanguageID], [CultureCode], [CultureName]) VALUES (1, 'en-US', 'English (United States)')
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Languages] OFF
INSERT INTO {databaseOwner}[{objectQualifier}PortalLanguages] ([PortalID], [LanguageID]) VALUES (0, 1)
GO

SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Roles] ON
INSERT INTO {databaseOwner}[{objectQualifier}Roles] ([RoleID], [PortalID], [RoleName], [Description], [IsSystemRole])
    VALUES (0, 0, 'Administrators', 'Administrators of this Website', 1)
INSERT INTO {databaseOwner}[{objectQualifier}Roles] ([RoleID], [PortalID], [RoleName], [Description], [AutoAssignment], [IsSystemRole])
    VALUES (1, 0, 'Registered Users', 'Registered Users', 1, 1)
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Roles] OFF
GO

INSERT INTO {databaseOwner}[{objectQualifier}UserPortals] ([UserId], [PortalId]) VALUES (2, 0)
INSERT INTO {databaseOwner}[{objectQualifier}UserPortals] ([UserId], [PortalId]) VALUES (3, 0)
INSERT INTO {databaseOwner}[{objectQualifier}UserRoles] ([UserID], [RoleID], [IsOwner]) VALUES (2, 0, 0)
INSERT INTO {databaseOwner}[{objectQualifier}UserRoles] ([UserID], [RoleID], [IsOwner]) VALUES (2, 1, 0)
INSERT INTO {databaseOwner}[{objectQualifier}UserRoles] ([UserID], [RoleID], [IsOwner]) VALUES (3, 1, 0)
GO

/* Friends and followers, the relationships every DNN portal has. */
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}RelationshipTypes] ON
INSERT INTO {databaseOwner}[{objectQualifier}RelationshipTypes] ([RelationshipTypeID], [Direction], [Name], [Description]) VALUES (1, 2, 'Friends', 'Friends')
INSERT INTO {databaseOwner}[{objectQualifier}RelationshipTypes] ([RelationshipTypeID], [Direction], [Name], [Description]) VALUES (2, 1, 'Followers', 'Followers')
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}RelationshipTypes] OFF
INSERT INTO {databaseOwner}[{objectQualifier}Relationships] ([RelationshipTypeID], [Name], [Description], [PortalID], [UserID]) VALUES (1, 'Friends', 'Friends', 0, -1)
INSERT INTO {databaseOwner}[{objectQualifier}Relationships] ([RelationshipTypeID], [Name], [Description], [PortalID], [UserID]) VALUES (2, 'Followers', 'Followers', 0, -1)
GO

SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Tabs] ON
INSERT INTO {databaseOwner}[{objectQualifier}Tabs] ([TabID], [TabOrder], [PortalID], [TabName], [IsVisible], [Level], [Title], [TabPath])
    VALUES (1, 1, 0, 'Home', 1, 0, 'Home', '//Home')
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Tabs] OFF
INSERT INTO {databaseOwner}[{objectQualifier}TabPermission] ([TabID], [PermissionID], [AllowAccess], [RoleID])
    SELECT 1, [PermissionID], 1, -1 FROM {databaseOwner}[{objectQualifier}Permission] WHERE [PermissionCode] = 'SYSTEM_TAB' AND [PermissionKey] = 'VIEW'
INSERT INTO {databaseOwner}[{objectQualifier}TabPermission] ([TabID], [PermissionID], [AllowAccess], [RoleID])
    SELECT 1, [PermissionID], 1, 0 FROM {databaseOwner}[{objectQualifier}Permission] WHERE [PermissionCode] = 'SYSTEM_TAB' AND [PermissionKey] = 'EDIT'
GO

/* The gallery module, installed, and one instance of it on the Home tab. SupportedFeatures: portable (1),
   searchable (2), upgradeable (4). */
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}DesktopModules] ON
INSERT INTO {databaseOwner}[{objectQualifier}DesktopModules] ([DesktopModuleID], [FriendlyName], [Description], [Version], [BusinessControllerClass],
    [FolderName], [ModuleName], [SupportedFeatures])
    VALUES (1, 'LanraVexGallery', 'LanraVex Gallery', '01.00.00', 'LanraVex.Modules.LanraVexGallery.LanraVexGalleryController',
    'LanraVexGallery', 'LanraVexGallery', 7)
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}DesktopModules] OFF
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}ModuleDefinitions] ON
INSERT INTO {databaseOwner}[{objectQualifier}ModuleDefinitions] ([ModuleDefID], [FriendlyName], [DefinitionName], [DesktopModuleID])
    VALUES (1, 'LanraVexGallery', 'LanraVexGallery', 1)
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}ModuleDefinitions] OFF
INSERT INTO {databaseOwner}[{objectQualifier}ModuleControls] ([ModuleDefID], [ControlKey], [ControlSrc])
    VALUES (1, NULL, 'DesktopModules/LanraVexGallery/ViewLanraVexGallery.ascx')
GO

SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Modules] ON
INSERT INTO {databaseOwner}[{objectQualifier}Modules] ([ModuleID], [ModuleDefID], [DesktopModuleID], [TabID], [ModuleTitle], [FriendlyName], [InheritViewPermissions], [PortalID])
    VALUES (10, 1, 1, 1, 'Gallery', 'LanraVexGallery', 1, 0)
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Modules] OFF
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}TabModules] ON
INSERT INTO {databaseOwner}[{objectQualifier}TabModules] ([TabModuleID], [TabID], [ModuleID], [ModuleDefID], [PaneName], [ModuleOrder], [ModuleTitle], [CultureCode])
    VALUES (10, 1, 10, 1, 'ContentPane', 1, 'Gallery', NULL)
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}TabModules] OFF
INSERT INTO {databaseOwner}[{objectQualifier}ModulePermission] ([ModuleID], [PermissionID], [AllowAccess], [RoleID], [PortalID])
    SELECT 10, [PermissionID], 1, -1, 0 FROM {databaseOwner}[{objectQualifier}Permission] WHERE [PermissionCode] = 'SYSTEM_MODULE_DEFINITION' AND [PermissionKey] = 'VIEW'
INSERT INTO {databaseOwner}[{objectQualifier}ModulePermission] ([ModuleID], [PermissionID], [AllowAccess], [RoleID], [PortalID])
    SELECT 10, [PermissionID], 1, 0, 0 FROM {databaseOwner}[{objectQualifier}Permission] WHERE [PermissionCode] = 'SYSTEM_MODULE_DEFINITION' AND [PermissionKey] = 'EDIT'
GO

/* The gallery instance's settings, as its settings page (not part of this source) would save them: the
   Default theme under DesktopModules/LanraVexGallery/Templates/Themes/Default/, uploads on, no cache. */
INSERT INTO {databaseOwner}[{objectQualifier}LanraVexGallery_Settings] ([PortalID], [ModuleID], [ThemeName], [ThemeFolder],
    [CategoryTemplate], [GalleryTemplate], [ItemTemplate], [DetailsTemplate], [ListItemsSorting], [GalleryItemsSorting],
    [CategoryItemsSorting], [ListItemsSortingDirection], [GalleryItemsSortingDirection], [CategoryItemsSortingDirection],
    [LightboxType], [Resizing], [MapsType], [DetailsThumbnailWidth], [DetailsThumbnailHeight], [ItemsListThumbnailWidth],
    [ItemsListThumbnailHeight], [GalleryThumbnailWidth], [GalleryThumbnailHeight], [CategoryThumbnailWidth],
    [CategoryThumbnailHeight], [NumberOfItemsListItemsPerPage], [NumberOfItemsListPagingLinks], [Numberofgalleryitemsperpage],
    [Numberofgallerypaginglinks], [Numberofcategoryitemsperpage], [NumberOfCategoryPagingLinks], [DisplayCategories],
    [DisplayItems], [DisplayDetails], [EnableUpload], [ShowImages], [ShowVideos], [ShowAudio], [UseCache], [WebpImageQuality])
    VALUES (0, 10, 'Default', 'Default', 'Category.html', 'Gallery.html', 'Item.html', 'Details.html', 0, 0, 0, 0, 0, 0,
    1, 0, 0, 800, 600, 200, 150, 200, 150, 200, 150, 12, 5, 12, 5, 12, 5, 1, 1, 1, 1, 1, 1, 1, 0, 80)
GO

/* The gallery instance's permissions, as its permissions page would save them: registered users may see and
   add comments, rate and like (administrators have every permission without a row). */
INSERT INTO {databaseOwner}[{objectQualifier}DNNGalleryPermissions] ([RoleID], [IsUserTable], [ModuleID], [ShowComments], [AllowToComment],
    [CommentEditing], [CommentDeleting], [ShowRating], [AllowToRate], [AllowToDownload], [AllowToLike], [AllowToUpload], [Approve])
    VALUES (1, 0, 10, 1, 1, 0, 0, 1, 1, 0, 1, 0, 0)
GO

/* The items list shows each item's likes, rating and comments, as the settings page would save it. */
UPDATE {databaseOwner}[{objectQualifier}LanraVexGallery_Settings] SET [ItemsListDisplayNumberOfLikes] = 1, [ItemsListDisplayMediaRatingValue] = 1,
    [ItemsListDisplayNumberOfComments] = 1 WHERE [ModuleID] = 10
GO

/* New uploads notify the Administrators role, as the module's notification settings would save it. */
UPDATE {databaseOwner}[{objectQualifier}LanraVexGallery_Settings] SET [SendApproveNotification] = 1 WHERE [ModuleID] = 10
INSERT INTO {databaseOwner}[{objectQualifier}LanraVexGallery_NotificationRolesSettings] ([ModuleID], [RoleID], [NewImage]) VALUES (10, 0, 0)
GO

/* A second gallery instance (ModuleID 20) on the Home tab, after the gallery: its settings page would have saved it as a
   tag cloud (DisplayMode 3) linking to the gallery (module 10 on tab 1), with the template Templates/Themes/Default/TagCloud.html. */
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Modules] ON
INSERT INTO {databaseOwner}[{objectQualifier}Modules] ([ModuleID], [ModuleDefID], [DesktopModuleID], [TabID], [ModuleTitle], [FriendlyName], [InheritViewPermissions], [PortalID])
    VALUES (20, 1, 1, 1, 'Tags', 'LanraVexGallery', 1, 0)
SET IDENTITY_INSERT {databaseOwner}[{objectQualifier}Modules] OFF
INSERT INTO {databaseOwner}[{objectQualifier}TabModules] ([TabID], [ModuleID], [ModuleDefID], [PaneName], [ModuleOrder], [ModuleTitle], [CultureCode])
    VALUES (1, 20, 1, 'ContentPane', 2, 'Tags', NULL)
INSERT INTO {databaseOwner}[{objectQualifier}LanraVexGallery_Settings] ([PortalID], [ModuleID], [ThemeName], [ThemeFolder],
    [CategoryTemplate], [GalleryTemplate], [ItemTemplate], [DetailsTemplate], [ListItemsSorting], [GalleryItemsSorting],
    [CategoryItemsSorting], [ListItemsSortingDirection], [GalleryItemsSortingDirection], [CategoryItemsSortingDirection],
    [LightboxType], [Resizing], [MapsType], [DisplayMode], [WidgetTargetModuleId], [WidgetTargetPageId], [UseCache])
    VALUES (0, 20, 'Default', 'Default', 'Category.html', 'Gallery.html', 'TagCloud.html', 'Details.html', 0, 0, 0, 0, 0, 0, 1, 0, 0, 3, 10, 1, 0)
GO

/* The portal's keys for the outside services, as the module's portal settings page would save them: Wistia and Vimeo
   uploads, Flickr, and the reCAPTCHA of anonymous comments. Here the services are their stand-in (stubs/WebServices). */
INSERT INTO {databaseOwner}[{objectQualifier}sggal_PortalSettings] ([PortalID], [WistiaAPIKey], [VimeoAPIToken], [FlickrApiKey],
    [GoogleReCaptchaSiteKey], [GoogleReCaptchaSecretKey]) VALUES (0, 'example-wistia-key', 'example-vimeo-token', 'example-flickr-key',
    'example-site-key', 'example-secret-key')
GO

/* Anonymous visitors (RoleID -3, unauthenticated users) may see and add comments, behind the reCAPTCHA. */
INSERT INTO {databaseOwner}[{objectQualifier}DNNGalleryPermissions] ([RoleID], [IsUserTable], [ModuleID], [ShowComments], [AllowToComment],
    [CommentEditing], [CommentDeleting], [ShowRating], [AllowToRate], [AllowToDownload], [AllowToLike], [AllowToUpload], [Approve])
    VALUES (-3, 0, 10, 1, 1, 0, 0, 0, 0, 0, 0, 0, 0)
UPDATE {databaseOwner}[{objectQualifier}LanraVexGallery_Settings] SET [UseGoogleRecaptchaOnComments] = 1 WHERE [ModuleID] = 10
GO

/* Two social media streams' settings, as the stream's settings page would save them: module 11 shows the albums of the
   Facebook page 1020304050, module 12 the photos of the Flickr user harbourphotos, two to a page, with the templates in
   DesktopModules/LanraVexGallery/Themes/Default/InputTemplates/. */
INSERT INTO {databaseOwner}[{objectQualifier}LanraVexGallery_SocialMediaStreamSettings] ([ModuleId], [ThemeName], [ThemeFolder],
    [GalleryTemplate], [ItemTemplate], [DetailsTemplate], [FacebookAccessTokenId], [FacebookAccessToken], [FlickrUsername], [StreamSource],
    [DisplayAllAlbums], [DisplayAlbums], [DisplayItems], [AlbumDisplayTitle], [AlbumNumberOfItemsPerPage], [AlbumDisplayNumberOfImageItems],
    [ItemsDisplayTitle], [ItemsNumberOfItemsPerPage], [AlbumLevelThumbnailSize], [ItemLevelThumbnailSize])
    VALUES (11, 'Default', 'Default', 'Albums.html', 'Items.html', 'Details.html', '1020304050', 'example-page-token', NULL, 0, 1, 1, 1, 1, 2, 1, 1, 2, 3, 3)
INSERT INTO {databaseOwner}[{objectQualifier}LanraVexGallery_SocialMediaStreamSettings] ([ModuleId], [ThemeName], [ThemeFolder],
    [GalleryTemplate], [ItemTemplate], [DetailsTemplate], [FacebookAccessTokenId], [FacebookAccessToken], [FlickrUsername], [StreamSource],
    [DisplayAllAlbums], [DisplayAlbums], [DisplayItems], [AlbumDisplayTitle], [AlbumNumberOfItemsPerPage], [AlbumDisplayNumberOfImageItems],
    [ItemsDisplayTitle], [ItemsNumberOfItemsPerPage], [AlbumLevelThumbnailSize], [ItemLevelThumbnailSize])
    VALUES (12, 'Default', 'Default', 'Albums.html', 'Items.html', 'Details.html', NULL, NULL, 'harbourphotos', 1, 1, 0, 1, 1, 2, 1, 1, 2, 3, 3)
GO
