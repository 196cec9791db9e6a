using System;
using System.Collections;

namespace PelroBex.Util
{
    /// <summary>
    /// Interface for actions. Action prototype should have afferent validation, acl, fetch and efferent persist methods,
    /// and only on returning be in charge of sending the user to any other page.
    /// 
    /// Two passes are performed through an action. The initial run through will validate the credentials, acl, and fetch data,
    /// which is safe to run again. If this passes, the passes is writted, which must not be rerun (such as creating a new 
    /// record).
    /// </summary>
    public abstract class Action
    {

        // Constants for error propoagation
        public const String ACTION_ACL_EXCEPTION = "actionAclException";
        public const String ACTION_VALIDATION_EXCEPTION = "actionValidationException";
        public const String ACTION_EXCEPTION = "actionException";
        public const String ACTION_USER = "actionUser";
        public const String ACTION_SUBJECT = "actionSubject";
        public const String ACTION_EXTENSION = "actionExtension";

        /// <summary>
        /// Validation method, will throw ActionValidationException if validation fails.
        /// </summary>
        /// <param name="args">Arguments</param>
        /// <param name="variables">Variables</param>
        protected abstract void Validate( Object[] args, IDictionary variables );

        /// <summary>
        /// ACL method, will throw ActionAclException if acl fails.
        /// </summary>
        /// <param name="args">Arguments</param>
        /// <param name="variables">Variables</param>
        protected abstract void Acl( Object[] args, IDictionary variables );

        /// <summary>
        /// Data fetch method, will throw ActionException in fetch fails.
        /// </summary>
        /// <param name="args">Arguments</param>
        /// <param name="variables">Variables</param>
        protected abstract void Fetch( Object[] args, IDictionary variables );

        /// <summary>
        /// Persist method, this method should perform the action's writes.
        /// </summary>
        /// <param name="args">Arguments</param>
        /// <param name="variables">Variables</param>
        protected abstract void Persist( Object[] args, IDictionary variables );

        /// <summary>
        /// WrapUp method, this method should cleanup, including any redirection the action is responsible for.
        /// </summary>
        /// <param name="args">Arguments</param>
        /// <param name="variables">Output variables</param>
        /// <returns>Extension the action is done with.</returns>
        protected abstract String WrapUp( Object[] args, IDictionary variables );

        /// <summary>
        /// Act method, performs the action. Called by ActionMapping.
        /// </summary>
        /// <param name="args">Arguments for the action</param>
        /// <param name="extension">Extension the action took</param>
        /// <param name="variables">Output variables</param>
        /// <returns>Extension for the action to process from</returns>
        public virtual String Act( Object[] args, String extension, IDictionary variables )
        {
            // Validate, Acl and Fetch come first because they can be rerun without side effects.
            // Persist is reached only if all three return without throwing, so a rejected or
            // failed action never writes.
            try
            {

                // Validate, ACLify and fetch
                Validate( args, variables );
                // The ACL check runs after validation, so invalid arguments are reported as a
                // validation failure even when the user would also fail the ACL.
                Acl( args, variables );
                Fetch( args, variables );

                // Then persist
                Persist( args, variables );
            }
            catch ( ActionAclException x )
            {
                // The caught exception is stored under its constant key for WrapUp to inspect. Add
                // is used, so a dictionary that already holds this key throws here on the standard
                // implementations, and WrapUp is then skipped. Exception types other than the
                // three caught ones also propagate and skip WrapUp.
                variables.Add( ACTION_ACL_EXCEPTION, x );
            }
            catch ( ActionValidationException x )
            {
                // Only the first failing step is recorded, because each step throws before the
                // next one runs.
                variables.Add( ACTION_VALIDATION_EXCEPTION, x );
            }
            catch ( ActionException x )
            {
                variables.Add( ACTION_EXCEPTION, x );
            }

            // Wrap up
            return WrapUp( args, variables );
        }

        /// <summary>
        /// This actions security behavior
        /// </summary>
        public virtual ActionSecurityBehaviour SecurityBehaviour
        {
            // Unless a subclass overrides this, every action reports Any as its security
            // behaviour.
            get
            {
                return ActionSecurityBehaviour.Any;
            }
        }

    }
}
