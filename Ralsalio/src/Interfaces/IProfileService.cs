/*
 * Profile service covering lookup by id or token, updates, removal by object id, location updates,
 * blocking, reporting, social media data and nearby-user search.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Plugin.Geolocator.Abstractions;

using Ralsalio.Authentication;
using Ralsalio.Models;

namespace Ralsalio.Interfaces
{
    public interface IProfileService
    {
        void BlockUser(string userId);
        /// <summary>
        /// Returns a named tuple of two lists, users and profiles, found around a geolocator
        /// Position.
        /// </summary>
        Task<(List<User> UserList, List<Profile> ProfileList)> GetAllNearbyProfilesAsync(Position currentUserPosition);        
        /// <summary>
        /// isSignUp defaults to false, so ordinary lookups need not pass it.
        /// </summary>
        Task<Profile> GetProfileByIdAsync(string id, bool isSignUp = false);
        Task<Profile> GetUserProfileByToken(UserContext userContext);
        Task<bool> RemoveProfileByObjectIdAsync(Guid objectId);
        void ReportUser(string userId);
        Task<bool> UpdateProfileAsync(Profile profile);
        /// <summary>
        /// Coordinates arrive as strings, longitude before latitude.
        /// </summary>
        Task<bool> UpdateUserLocationAsync(string longitude, string latitude, string userId);
        Task<Profile> GetSocialMediaData();
        Task<List<User>> UpdateBadgeText(List<User> UserList);
    }
}
