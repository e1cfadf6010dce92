/*
 * Holds the defaults for the connect components: ports, processing-unit and space names, registry
 * and grid identifiers, embedded icon strings, and properties that build file locations. The file
 * properties are recomputed on every read and chain together. The application folder under the
 * machine-wide common application data folder is the base for the database-config, settings-backup
 * and upgrade-grid file names and for EnsureConnectAppDir. The runtime deployment XML path is the
 * base for the mapping file location. DatabaseVersionIsCorrect compares CurrentBuildVersion with a
 * version string from the caller. The two keep-alive TimeSpan fields are the only mutable shared
 * state.
 */
using System;
using System.IO;
using System.Security.AccessControl;
using Lorsalia.Utilities.Generic;

namespace Lorsalia.CloudConnect.Utilities
{
    /// <summary>
    /// A static holder, so every caller reads the same values and nothing here needs an instance or
    /// initialization order beyond the static field initializers.
    /// </summary>
    public static class CloudConnectDefaultSettings
    {
        /// <summary>
        /// Private and only read by CurrentBuildVersion, where it is passed to
        /// ReflectionUtilities2.GetProductVersion together with true.
        /// </summary>
        static readonly System.Version CURRENT_CONNECT_VERSION = new System.Version("10.0.0.0");

        public static readonly string SELF_SIGNED_CERTIFICATE_ISSUER_NAME = "LorsaliaConnect";
        public static readonly int DEFAULT_ACCESS_SERVER_PORT = 8080;
        public static readonly int DEFAULT_RDP_PORT = 3389;
        public static readonly string DEFAULT_RUNTIME_PU_NAME = "LorsaliaConnectBusinessLogicPU";
        public static readonly string DEFAULT_MIRROR_PU_NAME = "LorsaliaConnectMirrorService";
        public static readonly string DEFAULT_SPACE_NAME = "LorsaliaConnectBusinessLogicCluster";
        public static readonly string ENCODED_SHORTCUT_DELIMITER = "$!$*";
        public static readonly string HIBERNATE_MAPPING_FILE = "CloudConnect.hbm.xml";
        /// <summary>
        /// Not readonly, unlike most fields here, so any code may reassign it and every later
        /// reader in the process sees the new interval; the initial value is ten seconds.
        /// </summary>
        public static TimeSpan DefaultStandaloneServerKeepAliveFrequencySecondsRemoteAgent = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Also reassignable and also ten seconds to start with; it is a separate field, so
        /// changing one interval does not change the other.
        /// </summary>
        public static TimeSpan DefaultStandaloneServerKeepAliveFrequencySecondsCommon = TimeSpan.FromSeconds(10);
        public static readonly string LorsaliaConnectExtensionOidVariableName = "LorsaliaConnectExtensionOid";
        /// <summary>
        /// A verbatim string, so the backslashes are literal separators. The path names a registry
        /// key without a hive, so the hive is chosen by whatever code opens the key.
        /// </summary>
        public static readonly string XAP_64_REGISTRY_PATH = @"SOFTWARE\GigaSpaces\XAP.NET\15.0.0\CLR v4.0.30319";

        public static readonly string XAP_64_UNINITIALIZED_GRID_NAME = "xap-15.0.0";

        /// <summary>
        /// Declared const, so the C# compiler copies the literal into every assembly that
        /// references it; consumers must be rebuilt to pick up a changed value.
        /// </summary>
        public const string DEFAULT_BAT_ICON_STRING =
            @"iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAF9SURBVFhH7dW7SsRAFMbx9QIi4gWtxE6wEARBrLSw09YXEFs7S0EEOzvRNxB8DsFH8BEECxVBvDVW6veHGRhnNpuT3eyQYj/4MWFmk3NCZpPWIIMEuZDbTKiVhIXfHh3Kltw5HDMXr1ErSR0NUID4OyXMFa39Sx0N+Lt7czhmLl5r28Cq0GUO1EqyL6eZUCtJHY/Aqu0jaEwDP058Up3MDXy7kedG/G9e3dgtUwM3siLXsixkU85kWliPL2xlbmBCRmVHjmVDyKT0vYFnoTh3HJ58IDT2EcxVVdoA723/sviS8ORHIaxfSbhmVdoAbysfvxG9d/Fhc4ZrVqUN4EXYbGzC8OQjGRceUThfhakBNtmYsA925cSNZF4eJL6wlamBS2GzsQkXhKzLucxJ3/8FHD+5MX4RfbqxW+YGvHthnW+5X4vHKjo2kEMzG9iWvUyolWRJ1jKhVhL+24uZUCsJX7jZAlPCO2EmmOsFtZIMy0iBISGdflMF12lCWq0/UVcN4EeC6QAAAAAASUVORK5CYII=";

        public const string DEFAULT_DESKTOP_ICON_STRING =
            @"iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAo1SURBVFhHtVYLcFTVGb7UQREQAREhmhBRRJ2CjrEq1hG1oINKWwo4rcrUqo1VChIUFRMMhLxMQkKyZrO7eZI3YfPYZLOPvHaT3exu9pV3dvMOwUBCwiNiIJLH1//cbKZssaXTmf4z/5y7d88933e+//vPvdyNkZqaOq+2RvMXs7n2fVNt9RtGo/Exs9ns6fr7/x/FhfnHK8vVk3pdBSx11T/abfrBRntte73d0FhvM9bSKLVbjSKr1fiV2WzaZbEYN9tsJh+r1bDOZtN71NXVrXAt9b+FoqRImpNVgAcePoYNL6dh57sy+H4qw+FQOZJOqCFX1qC21gCbRT9lt5kuN9abzjY2mNsaG+rMdrtZZbWYMiyURDDJajUFUu6z1hnespkNW+n6ZUbWZDI96IK7OVRymS4uLgd33iUAd3seuDtKwc2vArfYCM6jAQsf7sCK9aex5YN+JOX1I1vWi1x5HwpVDlTWtMBobYOl3gmLvWW6qanpsqOtqc/R0mBwtDUo2ttbCltbm1NNJv3vXHA3h7q0xLH/QBrmLSACy06CW0EE7teCe8ACzrOdxjN0/xKe2jGN1m6g83vA7AB0jUCFbQIq808oNl5HnnYMORXDyNecg8o4BJVhEI6uQZwfOgvy2emMjIxFLkj3UJfKzm3dLsYd84nAPTng7iuhnVcSuAmcdyu4h3rArRqC58arMBDohVFg4DxwdpjyIuUF+k3j9yNAL93vOAu09gMFxgnU1I/gdG87hMKE4djY2JsJFBYWLi5Xyi8+92ICbp/3HbilWeCWFxGBCtq5gQg0EoFOGs/htsd/QGrhDHAHAfBJanQSYM85oI/Az9B/A0ToPJE0OYG27kuot5uRkJDQ4oJ0j4oKxXoqwbUXNonhsTYN3ALKe/PBrVQTAR04Lzu4B51EgsrgdRF7Q66ji4Cbu4BGyiYqSXMvZd/Mrh1nZkh1DwKl5ik4e0ZQVVnGFKhwQbpHjaZiR3FRMZ7dKMFrf5CBW5hCKpARZ33gZSYCLTNl8DiPV/48hrom8kArYGymXdJYR36oo91aOgBrJ2Bn5IhQtuYnOMgwMlk+RCLhSReke9TqNIekeUV48hkx3v+kDPd4kwIL06kMhaQClYH5YBWVYTWV4f4BrN40isKqaejsQJWZ0gpo6ykbgGryRw2R0rfQSMRSVGPo6u5Bbm4OK0GsC9I99JrKtJM5xVjnI4LvHjWeeSmX2lBEZsx0lUI1U4pV9TQ6sWD9AI6nj0Otn4ZMM41i7TRKdIBcT5IbAIUJKLMAMrpOKR1Fb08nyP0Qi8V7XZDuodNWaFOS8/DoE0Ls+rAEr+8owpxFQnCLUqn1qCMYifuoHB4ayloiYceew4M4pfwR6UVjyCgaR2bJdWTJJ5CtmEKOEpCWAclFRKDgEnq721gLThKBjS5I96ipLHOEhJzAQ7+Mx7Y/SvHmzgIs9ZKQGRNcKpAflpM3VpApV9bQtRHbfHuRfPIy4tMpM65AmDWGhJxxiE7+BHHeBFKkU4hIIRJ5w+juaEJKSsoYkVjsgnSPqjLF0Ce7JVj9mBCb3sjCK69nYc2TtHt2KC0mQ/IqSEkF+YwnllVjw7Y2RIiGESocobyIMNEowsRXEJE4hsikq4hOHcfBY9eRUdAHR6sViYmSSy449+jv719appBf2bYjAV6PfIenf51MZpTg0aeSMXcpnQkLSYUlJ4jADSTuUWPNCxZ8HtyPz0MGKAdxIOw8vggfwVcRF3Ew6jL8Y67AN+AHlKg6YTFXs/r3uyDdw+lserS0uHDi6Q0x8Fgdh7XrEuC9VgAvyoUr4kgFyrvF1JbUFcvInMwPS4qwfJ0Wu/Y68cGBLrz/eS8+/PIMPvxqAL5fn8NHAUMEPoy39w1Bo3NArytnBOpckO5xurt7c5FUiuWrwrHc6ziRiMW9ntFYsjIS85dFgrsrmsxIStxNnmAk7iUSS07hLm8Ftrxjx3bfZmz7qwPbP+rA/kM6+B/JxMGvw+Hnd4DPkJAwSMQJSBQnWl2Q7tHaZN+bk3kSc37xDebMCcZtC8Mxd1EojSH0NgwmBUJdJJgfiMQSIrEkG3NX5uNXr2rxynYjtn9Qiy/8UxEUFAqxRILS0lLQxwyf7JrdO3o0eCoyMrI0KyvLxwU9ExaDPjLzRCYEgmKaVIydb6fD+5FYcFwQ5RHKQMqj4OZGEKHjRITOh8WsPbPx4FNyvLpdif1fxCEuToD29naMjY1hamoK09PTmJycxLVr1zA8PAx6RfNzgoODTW4ksjIyvo6PiUZevgiKskxUlJVCU6mlUYfEJDX2+BXitS3pWLWGzHgnIxZDSb6gg+pu72zs3ifkFx4aGuJBbwwGfuHCCATKBLR1dsPpcNDc78CUcMFzHL0efYIPH/4yJDgwN/pYWI9IEDtReCoLVeXFMNQoYdCpoa8ph0pVAWm+FoL4SgJV4vnNhXReZOLIkRB+5zeCz+58kEgFSv3xgmQRwmRp6OzoAH1rUqmOXk9OTP7YReGfsfPxnbd7eHh4bty48bn3du36JODgl2lxMcfsKeL4kcyUBGSfiIesIBXq0nyUqZTMWHx9mewsZmUfG7uGkQsXcCjXH88KFuEbaTqR7EBzczPsdhv/TGTEDSrcKojQA29u2fL7b/z9848fi0J0RDgE0d/icGAgb7LZmsuMMmTppBgdHaXX9Vm8GLMWL8dsgrWhiYDt/O41Gg3/zKGAQz9/Lvxr+Pj4rPvTO+/EBoeENEgkkkv0RkMgAR/yD8B+v/280xn4xMQEPsr7OzalLoNQlYauri6oas14/tv12By1FRU1euh0OpSXl/PP0LPjLoifD19f3/l+fn6vS6XSq4y1QqFAQUEB6Deys7MRHy/EZ/s/4xdjso+Pj+Pc8AjezfgbXpQsRvipaN75pdVG+AT9BvvEUfRVXYuqqqpbE6ByziGZDmu1WrBkD1VXV/ML0Pc/n3q9HsFHg3k5meGY7KwTOnt68duEl7CBap9YkMHXvdbagMbGRvoss8NEZbhlCZRKpTcl1Go1KisreXCDwcDXsbW1lU+bzYakxCTeUOepzxl4T08PAjOOwidqAT6W7EFDQwMcTic6yP2dnZ18tzAitzRhfHy8JwNn0s+CW61WtLW1obu7m08mr1KhpKM2lL/uP30a4bkiPBF+J3yFu9FKcxk4m9vX14cz358Bvfj4df5tG94YSUlJ7zFgVi+W9fX1cNBBwszFFm1paeEXY186AkE8qdIGs60BAakCXqlZcAbK1Bk4O8CrwOa6HUT/KYRC4W4qwTDbIQNnCzCZGQlGgJWB/ScSifgTjrWZxWLhCTPwLprPCLD5jCwDv+kovlVERUV5FhUVBZAaJtrZZar/hNPpnKZxmghM08KT1FpX4+LirpC0k6y+zGSzyrFrdo/J/rMvo/8m8vLybiMlHpLL5W9RGwZQS4aQR8JycnJCo6OjA4OCgt4LCAhYlyRO+pSZizmctRlLds3u3VxzjvsHBKy5kqGVxkQAAAAASUVORK5CYII=";

        public const string DEFAULT_APP_ICON_STRING =
            @"iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAW7SURBVFhHxZZtaFNXHMYvg30StjHwi47NDfdBhSEMJnthIk7d5r6I2sKE6ZiuHzZEUVu2KetAxagfmqmgOFaL6JeOVnEN1naazqZL07SNJG3T2peEpiUmpElIcr0v3Pvsf87NTfPSxrY4duCB5OTm/n/3nOf/nCvMN+D6E/qvVUD1R8CR956LsrcuPzDaC/3Ep8ClKmguG3RZWtgfnzEWBKC31QM/bYY21s8v1sU09HgEWiQELRxYsti9ngnAi5/fA12iorIINTgMddy3BA2UiN2/LABbdvbk5hMrvq4lyjmneI1yAPqJbdBH3NDTcSg997JqXaDM6w3JPW2GXKbaywMwtzPDsc9Ktw1yRyNkxy1o02PQY1PQo1PQph6TLzyGhnug9rdDyUrubDb+0/EHZLupppwke3N5AP3CAWhdVDD0GPLdei7V3QZoCqDKgMIkAeQLyBmAPAIpBYhJUgLIxAFaOaRnCHYSemgY2qSfNAjV1wnV22lcf63GuA8T3Tdbnsioz9neK847kJrqIDXXQR1wLAkAqRgpCiQjpCdAIgzEpw3NTJFCQGySFOTfDYDs0ki3rJBu/MLFlj8HMO6AZqO5VgvUlpPQehqhPboLrY+Cit1oqQDRAKLRKHIA4tWjYJKuHqEnoyfMAugdVii1qyH/sBLSoVeR+XYZ0l+9gNQuAYntAuKbBMQ20Oe9KxGvXI6ZnS8jeaYScUslYpYKZNrrkSal2n4vAbDb7XkA1gMQyQ/ile+puDoL0PjdggCi7wiIrBYQfk3A5OsCJt4QMLJKwOCbAh69JaCPfku1/5YDSAQGiwDOVkI8WwH55s8FANrlLVDqNkIfo60Y7oByzwq58ThdV4109folA0RGvejs7MwDqP0MYu1WKA8aCgEs66DWfwnoujHPfMFNmYHScZ0DpI5tgDbRT3tO+077r08NI3mxqgRAHugoAPB4PLMAmZoPINa8D833YBYg4OQAypn1uS2Qzm2FeHIjJGsFX4HMqe1kQDIfNyEzoGE+ufs2JEcjhmllTIB8DwQH+ooADq5F5uAa6mUyiAngbuAAmpPOCV3j89qEG5q3FarjJpL7XqGi5HjWBawDkgRAq6BQcbYFsVM7kag/NifAUG93IYC4fwXEg2/nCjEA/YGFA+gTzuw8QbFcYJkgZSBe/obakLKgCCC8ZdYDyqN2DH4owPdxKUAgQCelCZD+XIB0eE0hQON+YwuyXSBf2M63QG74HvKNamTO7SgCoP2nBEyc3o3gOgMgcnonxnYtw0jFSwUAXpejECBDZpIv7ikEsL4LrW4DzekUsV7qAjvUhxTX1AXMA6wNDYBsCLEAYkak4NECXsSprWMX9s8J4LD/VQqg2qyzAAnKdQZwcy8HgEbzKtsCI5bV/hYOoHpaiwCy6WcWo8CZ2LMcoeOflAAUJCED0EfMvSaAsfu5FWBtqN45TlF8GmpPE0UxHcO3TnGA5O4XjUg2I7gIQKGuYiactuwuAYjH43km3EzLyZ7UBHBdMQDyPDBfEsa/oJVw3aHCVJwDGLmf34bFACwFCwDkw6sLAWzHFgyQn4TJmk2Ik0wTmkGUaD5fAvD06dNZAOVSNu3yTIgM7et4F3RfCz8NletV1AVbkDm0atFnQfFhxM8BNnIA1+gQKgbgsTv/+4A2SF3R3QSxoQYZ69e50/BZAIngUCkAG4pMxRYBUO6FRJvyQ2y/hvj1H/GEjuX894HIqM84iNhgAKbG963F7W0r4Di6A67avfA3WBC03UC0zw5lhvr7Ob0RMQAew3ONcDjMA4Jd4Ha7+VKZstla4Hj4N3pd3RjyejAdfIxIaGLRAMHB7EG00MHcylomFAphdHSU/9npdBbCtRBchx293V0Y8vRiemwIkYB/TgBvzz+LAyg3UqkUh2OrNh9cW+tdCp77vHBv10M+x2P4vx75cH6/n8Mx8zFA9lv2sv9zCMK/8W3J1m0BkjIAAAAASUVORK5CYII=";

        public const string AccessibilityTestPrefix = "DatabaseAccessibilityTest";
        /// <summary>
        /// Being const, code that branches on this flag compiles with the value true fixed in, so
        /// changing it also requires rebuilding those callers.
        /// </summary>
        public const bool UseAutoUpnIfOneDomain = true;

        public const string DEFAULT_TE_ICON_STRING =
            @"iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAclSURBVFhHzZbpT1RnFMZpjGmapmUZYAA1oWltbWmVuiu7gLIPyCIqyBRExHFYijKAtSPCgGgU0LEKZV8sO1JWaytLjeDComwajTEx/TuenvPCnQ5FtP1g2g+/3Dvv2Z73vOfeOyYA3vkv+X8JmJmZkT979iztxYsX2rcB5+YaxjUNAmZnZ+XPnz//gxzxNuEaXGuRAFY3OTmJsbFRjI2PYXx8HA8fTuDRo4eYnHyEqalJTE9PEdOYmSFmpzE7OyPg32xjH/blGI6dmBinPGMYpZyjow/w4MF9sj0C11ok4P79+9qxsbnCExMcPEFJHooAhsUxU1Nc6C+kdcmPY6R4zsVwXmZ0dJREPMC9e/e0iwSQUfuq4saFefev4u9C/i7CWADDm10kgBy1HMAKdfoziD17Akcu5kJ9OQ9JP+Qj+UoBUq6eRWoJc06QQvcpVwvIdkb4HNXnQXVJR3E5SCw+jcOF2Th0QQtlQRZUOg2GBgckEYsFUHEh4Pbt2wj6/ghS6i/iRFsZtB2VOPVzNU531iCnqxa53XUL4DW2sQ/7nmwvF3FZLaXIbC5BeuMVJNcWISQ3FRVN194s4M6dO/A9HocjRdlIKz2H9PJCZFQWIauaBNVcwne1euLyPHqxlkk29mHfYz+eF3Gp1JkU6oxar0MCdUGRkYCyn2qlo1hawN27d+Gq2ovI7FQoz2Uh9vxJHCzUIr44GwkXqa36HCJ3jks5Yi2++JTwYV/luROIKchEdL4GUXnp2JebhvDvk7BDtR/lDXWvF8DDQwMCx28C4ZWmhP93iQg8pYbidDK1MAW7dd8iND8NYWeO0ZXISxNrwTkpUGQnIUirRsBJFfxOJMI3MwE+GfHwpm56JEdjfUwgyhvnBBBLC+Azsg93x1dxQdio3oOtqfuxLS0a24/HwFmjhEtmLFyy4gTOGbFwojW2sQ/7bknei03qSGxURWBDYhgcD4XA4YAf7ENcUPZPBPBjYxmwGXbhrrA/sAsfx/lj9aFABFz2heNxBT5T7caao6HEbroPwaeJwfg0IQir4wPxyUF/fKn2wc7znviIYu2jvLEq0gO2IU6Q+az/ZwIYM9/1kAVvhfUeN9js3wHbaC+sy/RCaJUnPlbtwoo4H4Fd7C7YKXfCNsabfDxhf3AHAktc4JDqCusIItwFst3bYRGwCabe61DRfO3NAvhlwgIsFFtgGeEC671usN7vAXnUDnx53AuR9R5YGe8FGypqE+MF+QFPYVuh9EBopTPWJLvCiuIsw5xhGeoEC9qIuf9GmHqtQ2XrT68XQIg3mxm1yyJoMyzDnWEVSQL2uUNOIsKq3bD+pCdslSxAYk6APMoDazVuUJQ6iTjLMLry7g0C1qKmvUkIeO1jSJ9LmPp8DXMSIKNdWO2hVlIXQipc4ZhF58nFv6G2H/SBbbwfXX1hQ0chP0DdiKLhPeaCgKvbxO5F++cFfEgC6jpa3izg8ePHMN1FAgI3QUZJuJ1Wka6wi3GDPNoDNko6byp8tN8dyUPuSCKO/OYGW5oJ7oT1XlfY7OP2b4csZBsdJQnwmxNQ39kmnrJXCuBvAT8BT548gelOR5jT4PAOuAuipdwJngXavd3hAKxMCsGqb8MEK9XBsEvwh5zmgo9MRu234OK0e4ugLTDz24APPdeiofv6mwU8ffpUCDDz3SAGURa8TeyEk3JyOZ277SE/rFArsDI1VLDiqIK64gtrehJ4cEVxKmweuFlsxIyOlAU09nQsLYAnU+qAy+EIMYisnM+Pk3AyTiyeDBo4OR2FDbXdJo7On+6tqDsy6hSLNqMYfpJEDjpOU29HyP23YGRcFF9aAA8Ii5h+PIOWvk40E62/dKP911509N9A5+BNdP/+G3rvDKBveBB9I0Nz0D2vsa1z4CY6bt1A+80etN7oQlPvz2iinQ9PjIrcSwrgRTayCEkIw4MpIb2ojDG2SzGMlGe+oPifYcRiASMjI1oCDH8RJejvkwH+UL0KYx/j2P7+fpSXl6OsrAy3bt3C8PCwgD75iwWQc/bg4CCY2tpaFBYWGigqKlpAcXGxwHiNCwwNDRngPKWlpeK9wpSUlGBgYECIIt/sBQJMTEyWX79+Xdfb2wuGA3U6HfLy8lBQUCBE6PV6sc6J+P7ChQvClp+fL/y6urrQ19dngPNUVFQYjoQ70dPTg+5umqn2dh3XnK9tsoz4gHakaW5uRmVlJRQKBdzd3cW1qqoKra2tBtra2hZgbGNaWloMNDU1obq6WuRobGwUvxnqmIZrztc2WU6YOzg4ONEOX9bV1QnnhoYG4VxfXy+ORILtxhjbJGpqahbAIiSogy8dHL5wopqy+dpChSmx2t7e3lelUhVnZGTUazQaAd//G6Q4Y9LT08WVc3MNrjVfc5k0A+8S5sQqgo2fvyU4N9fgWu8aDyF3gdvx3jzvvyWk/FxrGYB3/gQe5QOSRPF5pwAAAABJRU5ErkJggg==";

        public const string DEFAULT_LINUX_APP_ICON_STRING =
            @"iVBORw0KGgoAAAANSUhEUgAAACAAAAAgCAYAAABzenr0AAAAAXNSR0IArs4c6QAAAARnQU1BAACxjwv8YQUAAAAJcEhZcwAADsMAAA7DAcdvqGQAAAN/SURBVFhH1ddrSFNhGAfwXdh0LcluhLrWSK3mtIwV1MxLV6GyzCItM2WkycxAKCozCPSb1AcJsii6fMs+RETYhSJIguxiprkYGSSkBKHTDFrznKf/u3bstL0jvCzqDz9EfN7zfzZ3jqj4XzMVCuAYHAAL/LUsg14gGRGuQASENWroBnm53FkIa9ir5xVLvGCAsCVbo9FQQkLCaGlWVhbZbDb5EnsgbFlTXr6fWloeU1KSmaxWKzmdTuro6CCz2SwtcNQ3GY6o1eoVubm5FB8fT/biTbQ7fyMVFRVRTs5mKikpkRY45RsOR1QqZdLS1MXUfGUJic5YEt/GUcs1Ez25e4gMhlhpAXY3hCd6nXLWyYNRKI8LsitHJy3wwDccjkzRqTTFOxeKotP0q7wL78SHfFqdkSIt8A1i2PykR6lUWgsLC0kcukfiu5UkdmeQ6L5BoihQU1OTtABzlc1PdrRYoLWxsRGFYhCv1yu/PdmTMZsdmszUZ2ZmkiAI3AWYuro6+bvQA9NhUrIeBPY284olPT09xB5UmJVchwlHBU6dTkdut5tbLGe32+ULMLkwoWQBlZWVcQsDdXZ2Bi7wDCaUs/jwkcvl4hbyWCwW+QLsA7kIxpVoGExLS+MWhcIezzgndxjGldNANTU13KJQqqqqAhe4BmNLhFahwRf2951C3fuhVFRUBC5wH8ae2spoV035NCot3cct4hE8vbRj29rfFpgZrbrErjemeF4YS8TX80Sg4+XRVF1dTR6Ph1sqJzhX0ZkTM0bLY2ar6f2duDbfRf8UlKlhA1wEgZUznpdGSlmgofT0dOrr6+MWj+qy0ufHBtq7VU9b1ujoeVMMu8aw0G6M9NeEDgYzpNJAjy7PISVekclkosHBQX458yaFex7OAXuohQ4GLLIDQRwFUZSYmEgDAwPc8oaGBvr40MA969cMOn9dcPBDq2w4iPfVPBoZehpU3N/fTw6Hg6ZFqWik3cg96+cGo78uOPjhdtkwV8fN+b4HTX19PdXW1lJeXh7p9XrfBy7VrOWege9wAeb/bAoRDBjgKnwC3oXIi1eoVvs+4QIMQz98Yd+vs0WS2B50pg3G9q8bDighGRxwCzzgu6Drduzd5cna5RhjD6rRREYotOdPzsjGzIg0C+x3rvePjD+4SAxU4layf22d+1txYDBjw+wR2Ay4cf7pKBQ/AKCGcnnYBmDbAAAAAElFTkSuQmCC";
        /// <summary>
        /// Holds the name of an environment variable, not its value; callers look up the actual
        /// value through this name.
        /// </summary>
        public const string RESTART_XAP_EVENT_ENV = "EC_RESTART_XAP_EVENT_NAME";

        /// <summary>
        /// The relative path is passed verbatim, including the ${Config} token, to
        /// CloudConnectTestSettings.FindFileInDeployment. Whatever that method returns is the
        /// result, and because this is a getter with no caching, the search runs on every access.
        /// </summary>
        public static string RuntimeProcessingUnitDeploymentXml
        {
            get
            {
                return CloudConnectTestSettings.FindFileInDeployment(@"MegaConnectRuntimeComponent\MegaConnectRuntimeProcessingUnit\bin\x64\${Config}\RuntimeProcessingUnitDeployment.xml");

            }
        }

        /// <summary>
        /// Same lookup as RuntimeProcessingUnitDeploymentXml, but for the mirror unit's deployment
        /// file; the two are resolved independently.
        /// </summary>
        public static string MirrorProcessingUnitDeploymentXml
        {
            get
            {
                return CloudConnectTestSettings.FindFileInDeployment(@"MegaConnectRuntimeComponent\MirrorService\bin\x64\${Config}\MirrorProcessingUnitDeployment.xml");

            }
        }

        /// <summary>
        /// Puts the mapping file next to the runtime deployment XML. For example, if the lookup
        /// returns C:\d\bin\RuntimeProcessingUnitDeployment.xml, Path.GetDirectoryName gives
        /// C:\d\bin and the result is C:\d\bin\CloudConnect.hbm.xml. If the lookup returns null,
        /// GetDirectoryName yields null and Path.Combine throws ArgumentNullException.
        /// </summary>
        public static string HibernateMappingFileDeploymentLocation
        {
            get
            {
                return Path.Combine(Path.GetDirectoryName(RuntimeProcessingUnitDeploymentXml), HIBERNATE_MAPPING_FILE);

            }
        }

        /// <summary>
        /// A fixed masking string exposed as a constant, so callers can compare against it or
        /// display it in place of a real value.
        /// </summary>
        public const string DUMMY_PASSWORD = "**********";
        /// <summary>
        /// Together with ESG_PORT_PLACEHOLDER, this gives a host and port pair that callers can use
        /// while no real endpoint is configured.
        /// </summary>
        public const string ESG_HOST_PLACEHOLDER = "localhost";
        public const int ESG_PORT_PLACEHOLDER = 1;



        /// <summary>
        /// Built from Environment.SpecialFolder.CommonApplicationData, the shared per-machine
        /// folder rather than a per-user one. Reading the property does not create the directory;
        /// EnsureConnectAppDir does.
        /// </summary>
        public static string CLOUD_CONNECT_APP_DIR
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LorsaliaConnect"); }

        }

        /// <summary>
        /// On Linux the log location comes from DebuggingNoTranslate.LINUX_LOG_DIR. On other
        /// systems it is the same path as CLOUD_CONNECT_APP_DIR, so logs and configuration files
        /// share one folder.
        /// </summary>
        public static string CLOUD_CONNECT_LOG_DIR
        {
            get
            {
                if (OperatingSystemVersionExtensions.IsLinux())
                {
                    return DebuggingNoTranslate.LINUX_LOG_DIR;
                }
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "LorsaliaConnect");

            }
        }

        /// <summary>
        /// The returned string is later parsed by DatabaseVersionIsCorrect, so it must be in the
        /// dotted numeric form that System.Version accepts.
        /// </summary>
        public static string CurrentBuildVersion
        {
            get
            {
                return ReflectionUtilities2.GetProductVersion(true, CURRENT_CONNECT_VERSION);
            }
        }

        public static bool DatabaseVersionIsCorrect(string dbVersion)
        {
            System.Version v = new System.Version(CurrentBuildVersion);
            System.Version dbv = new System.Version(dbVersion);
            return (v.Major == dbv.Major) && (v.Minor == dbv.Minor);
        }

        /// <summary>
        /// Like the file names that follow, this only builds a path under CLOUD_CONNECT_APP_DIR;
        /// the folder may not exist yet unless EnsureConnectAppDir has run.
        /// </summary>
        public static string DbConfigFileName { get { return Path.Combine(CLOUD_CONNECT_APP_DIR, "DbConnection.xml"); } }
        public static string XapSettingsCopyFileName { get { return Path.Combine(CLOUD_CONNECT_APP_DIR, "SettingsBackup.xml"); } }

        /// <summary>
        /// Unlike the neighbouring file names, this is a bare file name with no directory, so the
        /// caller decides where it is resolved.
        /// </summary>
        public static readonly string HIBERNATE_CONFIG_FILENAME = "hibernate.cfg.xml";

        /// <summary>
        /// Acts only when the folder is missing. An existing folder is left as it is, including its
        /// current permissions; the rights passed here apply only through
        /// DirectoryUtils.CreateFolderWithUserRights when the folder is created.
        /// </summary>
        public static void EnsureConnectAppDir()
        {
            if (!Directory.Exists(CLOUD_CONNECT_APP_DIR))
            {
                DirectoryUtils.CreateFolderWithUserRights(CLOUD_CONNECT_APP_DIR, FileSystemRights.Read);
            }
        }

        /// <summary>
        /// Another path under the application folder, recomputed on each read from
        /// CLOUD_CONNECT_APP_DIR, so it always follows the current common application data
        /// location.
        /// </summary>
        public static string UpgradeGridFileName { get { return Path.Combine(CLOUD_CONNECT_APP_DIR, "UpgradeGridName.txt"); } }


    }
}
