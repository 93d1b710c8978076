/*
 * Tests the wrapper by building objects, writing them to XML and checking the elements and
 * attributes that each setter produced. Read gives a fresh temporary path to a writer callback,
 * then parses the file and deletes it. WriteScene wraps Read for a Scene filled by a callback, so
 * the assertions run on parsed XML after the scene is disposed. Some tests call the native API
 * directly on a wrapper's Ptr, either to compare its output with the wrapper's or to add to it.
 * The renderer test captures log output by redirecting descriptor 2 through libc, and the
 * lifecycle test reads IsValid by reflection.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using Indigo;
using Xunit;

namespace Indigo.Tests
{
    public class WrapperTests
    {
        /// <summary>
        /// These are bound by name to the C library, so they only resolve where libc exists. dup
        /// returns a new descriptor for the same open file and is used here to save stderr, while
        /// dup2 makes its second descriptor refer to the first's file.
        /// </summary>
        [DllImport("libc")]
        private static extern int dup(int fd);

        [DllImport("libc")]
        private static extern int dup2(int fd, int fd2);

        /// <summary>
        /// GetTempFileName already creates the file, so the writer receives an existing empty path.
        /// XDocument.Load reads the whole file into memory, so deleting the file afterwards leaves
        /// the returned element usable.
        /// </summary>
        private static XElement Read(Action<string> write)
        {
            string path = Path.GetTempFileName();
            write(path);
            var root = XDocument.Load(path).Root;
            File.Delete(path);
            return root;
        }

        /// <summary>
        /// The method group scene.WriteToXML is passed as the writer. The returned XML stays usable
        /// after the using block disposes the scene.
        /// </summary>
        private static XElement WriteScene(Action<Scene> build)
        {
            using (var scene = new Scene())
            {
                build(scene);
                return Read(scene.WriteToXML);
            }
        }

        /// <summary>
        /// Initialize returns 0 on a live context and -1 once the context is disposed. DllPath must
        /// read back as the directory of the assembly that holds API.
        /// </summary>
        [Fact]
        public void Context_InitializesWithDllPath_AndReturnsMinusOneOnceDisposed()
        {
            var context = new Context();
            context.DllPath = API.AssemblyDirectory;
            Assert.Equal(Path.GetDirectoryName(typeof(API).Assembly.Location), context.DllPath);
            Assert.Equal(0, context.Initialize());
            context.Dispose();
            Assert.Equal(-1, context.Initialize());
        }

        [Fact]
        public void Mesh_WritesMixedTrianglesAndQuadsWithUvsAndMaterialIds()
        {
            using (var mesh = new Mesh("plate"))
            {
                mesh.Vertices = new[] { new Vec3(0, 0, 0), new Vec3(1, 0, 0), new Vec3(1, 1, 0), new Vec3(0, 1, 0.5f) };
                mesh.TextureCoordinates = new[] { new Vec2(0, 0), new Vec2(1, 0.25f) };
                mesh.Faces = new Face[] { new Triangle(0, 1, 2, 1, 0, 1, 3), new Quad(0, 1, 2, 3, 1, 0, 1, 0, 2), new Triangle(2, 3, 0, 4) };
                mesh.NormalSmoothing = true;
                mesh.AddUsedMaterial("steel");
                mesh.Build();

                // The same assertions run on the wrapper's WriteToFile and on the native
                // indigo_write_mesh_to_file called with the mesh's Ptr, so both paths must write
                // identical elements.
                foreach (var written in new[] { Read(mesh.WriteToFile), Read(path => API.indigo_write_mesh_to_file(mesh.Ptr, path)) })
                {
                    Assert.Equal("plate", (string)written.Attribute("name"));
                    Assert.Equal(new[] { "0 0 0", "1 0 0", "1 1 0", "0 1 0.5" }, written.Elements("vertex").Select(x => x.Value));
                    Assert.Equal(new[] { "0 0", "1 0.25" }, written.Elements("uv").Select(x => x.Value));
                    var faces = written.Elements().Where(x => x.Name == "triangle" || x.Name == "quad")
                        .Select(x => x.Name + ":" + (string)x.Attribute("vertices") + "/" + (string)x.Attribute("uvs") + "/" + (string)x.Attribute("mat_id"));
                    // The four-argument Triangle(2, 3, 0, 4) has no uv indices, so it writes uvs 0
                    // 0 0 with material id 4. Floats such as 0.5f and 0.25f must print with no
                    // extra digits.
                    Assert.Equal(new[] { "triangle:0 1 2/1 0 1/3", "quad:0 1 2 3/1 0 1 0/2", "triangle:2 3 0/0 0 0/4" }, faces);
                    Assert.Equal("1", written.Element("normal_smoothing").Value);
                    Assert.Equal("steel", written.Element("material_used").Value);
                }
            }
        }

        [Fact]
        public void Materials_DefaultIsGrey_AndDiffuseColourIsClamped()
        {
            using (var plain = new Material("plain"))
            using (var grey = Material.CreateDefault())
            using (var red = Material.CreateDiffuse("red", 1.5, -0.2, 0.5))
            {
                var materials = WriteScene(scene => { scene.Add(plain); scene.Add(grey); scene.Add(red); }).Elements("material").ToList();
                Assert.Equal(new[] { "plain", "Default", "red" }, materials.Select(x => (string)x.Attribute("name")));
                // A material built only from a name has no diffuse element. CreateDefault is named
                // Default with a 0.8 grey, and CreateDiffuse clamps each channel to the range 0 to
                // 1, so 1.5, -0.2, 0.5 becomes 1 0 0.5.
                Assert.Null(materials[0].Element("diffuse"));
                Assert.Equal("0.8 0.8 0.8", materials[1].Element("diffuse").Element("colour").Value);
                Assert.Equal("1 0 0.5", materials[2].Element("diffuse").Element("colour").Value);
            }
        }

        [Fact]
        public void Model_SplitsTransformIntoRotationRowsAndPosition_AndNamesMeshAndMaterials()
        {
            using (var mesh = new Mesh("cube"))
            using (var a = new Material("a"))
            using (var b = new Material("b"))
            using (var model = new Model("cube_model", mesh))
            {
                // This overload takes the matrix by rows. Their first three columns become the
                // rotation rows 0 -1 0, 1 0 0, 0 0 2, the fourth column becomes pos 5 6 7, the
                // last row is not written, and the second argument is keyframe time 1.
                model.Transform(new Transform(new Vec4(0, -1, 0, 5), new Vec4(1, 0, 0, 6), new Vec4(0, 0, 2, 7), new Vec4(0, 0, 0, 1)), 1);
                // The overload that takes a rotation and a position writes a keyframe at time 0.
                // It is added next to the time-1 keyframe and does not replace it.
                model.Transform(new RotationMatrix(new Vec3(1, 2, 3), new Vec3(4, 5, 6), new Vec3(7, 8, 9)), new Vec3(-1, -2, -3));
                model.SetMaterials(new[] { a, b });

                var written = WriteScene(scene => scene.Add(model)).Element("model");
                // Keyframes are looked up by their time attribute, so their order in the output is
                // not checked.
                var keyframes = written.Elements("keyframe").ToDictionary(x => (string)x.Attribute("time"));
                Assert.Equal("0 -1 0 1 0 0 0 0 2", keyframes["1"].Element("rotation").Value);
                Assert.Equal("5 6 7", keyframes["1"].Element("pos").Value);
                Assert.Equal("1 2 3 4 5 6 7 8 9", keyframes["0"].Element("rotation").Value);
                Assert.Equal("-1 -2 -3", keyframes["0"].Element("pos").Value);
                Assert.Equal("cube", written.Element("mesh").Value);
                Assert.Equal(new[] { "a", "b" }, written.Elements("material").Select(x => x.Value));
            }
        }

        [Fact]
        public void Camera_SendsFovWithSensorWidth_AndAperatureWithFocalLength()
        {
            using (var camera = new Camera())
            {
                camera.Position = new Vec3(1, 2, 3);
                camera.Forward = new Vec3(0, 1, 0);
                camera.Up = new Vec3(0, 0, 1);
                camera.SensorWidth = 0.024;
                camera.FocalLength = 0.05;
                camera.FOV = 40;
                camera.Aperature = 2.8;
                camera.Exposure = 0.01;
                camera.LensRadius = 0.002;
                camera.FocusDistance = 4;
                camera.Autofocus = true;
                camera.LensShiftRight = 0.1;
                camera.LensShiftUp = -0.2;

                var written = WriteScene(scene => scene.Add(camera)).Element("camera");
                // FOV is sent together with the sensor width, which becomes an attribute of fov.
                // Aperture carries focal_length as an attribute, and the focal length is also
                // written as lens_sensor_dist.
                Assert.Equal("0.024", (string)written.Element("fov").Attribute("sensor_width"));
                Assert.Equal("40", written.Element("fov").Value);
                Assert.Equal("0.05", (string)written.Element("aperture").Attribute("focal_length"));
                Assert.Equal("2.8", written.Element("aperture").Value);
                Assert.Equal("0.05", written.Element("lens_sensor_dist").Value);
                Assert.Equal("1 2 3", written.Element("pos").Value);
                Assert.Equal("0 1 0", written.Element("forwards").Value);
                Assert.Equal("0 0 1", written.Element("up").Value);
                Assert.Equal("0.01", written.Element("exposure_duration").Value);
                Assert.Equal("0.002", written.Element("lens_radius").Value);
                Assert.Equal("4", written.Element("focus_distance").Value);
                Assert.Equal("1", written.Element("autofocus").Value);
                Assert.Equal("0.1", written.Element("lens_shift_right_distance").Value);
                Assert.Equal("-0.2", written.Element("lens_shift_up_distance").Value);
            }
        }

        [Fact]
        public void Backgrounds_AndApiLighting_AreWrittenWithTheScene()
        {
            using (var sun = Background.CreateSunSky(0.1, 0.2, 0.9, "original"))
            using (var uniform = Background.CreateUniform(0.5, 0.6, 0.7, 2))
            {
                // Dummy lighting is created through the API before the scene exists, yet a
                // dummy_lighting element is still expected in this scene's output.
                API.create_dummy_lighting();
                // The raw indigo_create_sunsky call on scene.Ptr adds a second sunsky after the
                // wrapper's. That is why suns[0] is the one built with sundir 0.1 0.2 0.9 and
                // model original.
                var written = WriteScene(scene => { scene.Add(sun); scene.Add(uniform); API.indigo_create_sunsky(scene.Ptr); });
                var suns = written.Elements("sunsky").ToList();
                Assert.Equal(2, suns.Count);
                Assert.Equal("0.1 0.2 0.9", suns[0].Element("sundir").Value);
                Assert.Equal("original", suns[0].Element("model").Value);
                Assert.Equal("0.5 0.6 0.7", written.Element("uniform").Element("colour").Value);
                Assert.Equal("2", written.Element("uniform").Element("gain").Value);
                Assert.NotNull(written.Element("dummy_lighting"));
            }
        }

        [Fact]
        public void Tonemapping_SendsTypeCodeAndValues()
        {
            using (var tm = new Tonemapping())
            {
                tm.Type = Tonemapping.TonemappingType.Camera;
                tm.Iso = 200;
                tm.PreScale = 2;
                tm.PostScale = 1.5;
                tm.Scale = 0.5;
                tm.Burn = 0.3;
                tm.EV = -1;
                tm.ResponseFunctionPath = "dscs315.txt";
                Assert.Equal(Tonemapping.TonemappingType.Camera, tm.Type);

                var written = WriteScene(scene => scene.Add(tm)).Element("tonemapping");
                var values = written.Elements().Select(x => x.Name + "=" + x.Value);
                // Camera tonemapping is written as type code 1002. The elements must come in
                // exactly this order, and EV is written as ev_adjust.
                Assert.Equal(new[] { "type=1002", "iso=200", "prescale=2", "postscale=1.5", "scale=0.5", "burn=0.3", "ev_adjust=-1", "response_function_path=dscs315.txt" }, values);
            }
        }

        [Fact]
        public void RenderSettings_SendsEachSetting()
        {
            using (var rs = new RenderSettings())
            {
                rs.Width = 800;
                rs.Height = 600;
                rs.SuperSampleFactor = 2;
                rs.HaltSamplesPerPixel = 100;
                rs.HaltTime = 60;
                rs.Dithering = true;
                rs.Vignetting = false;
                rs.ShadowPass = true;
                rs.ForegroundAlpha = true;
                rs.MaterialIdTracer = true;
                rs.DepthPass = true;
                rs.InfoOverlay = true;
                rs.Bidirectional = false;
                rs.Metropolis = true;
                rs.ImageSavePeriod = 30;

                var written = WriteScene(scene => scene.Add(rs)).Element("render_settings");
                var values = written.Elements().Select(x => x.Name + "=" + x.Value);
                // Booleans become 1 or 0, and ForegroundAlpha is written as
                // render_foreground_alpha. The order of the elements is also part of the check.
                Assert.Equal(new[] { "width=800", "height=600", "super_sample_factor=2", "halt_samples_per_pixel=100", "halt_time=60", "dithering=1", "vignetting=0",
                    "shadow_pass=1", "render_foreground_alpha=1", "material_id_tracer=1", "depth_pass=1", "info_overlay=1", "bidirectional=0", "metropolis=1", "image_save_period=30" }, values);
            }
        }

        [Fact]
        public void Scene_WritesEveryAddedObjectInOrder()
        {
            using (var mesh = new Mesh("m"))
            using (var material = new Material("mat"))
            using (var model = new Model("model", mesh))
            using (var camera = new Camera())
            using (var background = Background.CreateUniform(1, 1, 1, 1))
            using (var tm = new Tonemapping())
            using (var rs = new RenderSettings())
            {
                var written = WriteScene(scene =>
                {
                    scene.Add(mesh);
                    scene.Add(material);
                    scene.Add(model);
                    scene.Add(camera);
                    scene.Add(background);
                    scene.Add(tm);
                    scene.Add(rs);
                    // The ground plane and the two raw API calls come after the wrapper objects,
                    // so the expected sequence ends with ground_plane, material, plane. The
                    // uniform background is written as uniform.
                    scene.AddGroundPlane(-1, 50);
                    API.indigo_create_default_material(scene.Ptr);
                    API.indigo_create_plane(scene.Ptr);
                });
                // dummy_lighting elements are left out, so only the objects added here are
                // compared in order.
                Assert.Equal(new[] { "mesh", "material", "model", "camera", "uniform", "tonemapping", "render_settings", "ground_plane", "material", "plane" },
                    written.Elements().Where(x => x.Name != "dummy_lighting").Select(x => x.Name.LocalName));
                Assert.Equal("-1", written.Element("ground_plane").Element("altitude").Value);
                Assert.Equal("50", written.Element("ground_plane").Element("width").Value);
            }
        }

        [Fact]
        public void Renderer_ReportsEachCallOnTheScene()
        {
            string log = Path.GetTempFileName();
            // A duplicate of stderr is saved so descriptor 2 can be restored once the renderer's
            // output has been captured.
            int saved = dup(2);
            using (var context = new Context())
            using (var scene = new Scene())
            using (var camera = new Camera())
            using (var renderer = new Renderer(context))
            using (var stream = new FileStream(log, FileMode.Create))
            {
                // The camera gives the scene exactly one object, which is why every expected log
                // line ends with scene of 1 objects.
                scene.Add(camera);
                // On Unix the file handle value is its descriptor. From here until the restore,
                // anything written to stderr, including the renderer's reports, goes to the log
                // file.
                dup2((int)stream.SafeFileHandle.DangerousGetHandle(), 2);
                renderer.InitializeWithScene(context, scene);
                renderer.Start();
                renderer.Pause();
                renderer.Resume();
                renderer.UpdateScene();
                renderer.Stop();
                dup2(saved, 2);
            }
            // The log is read only after the using block has closed the stream. Each kept line is
            // split on colon and comma, and the second piece is trimmed: a line such as renderer:
            // started, scene of 1 objects yields started.
            Assert.Equal(new[] { "initialised", "started", "paused", "resumed", "scene updated", "stopped" },
                File.ReadAllLines(log).Where(x => x.EndsWith("scene of 1 objects")).Select(x => x.Split(':', ',')[1].Trim()));
            File.Delete(log);
        }

        [Fact]
        public void EveryObject_IsValidOnceCreated_AndNotAfterDispose()
        {
            var context = new Context();
            var mesh = new Mesh("m");
            IDisposable[] objects = { context, mesh, new Material("mat"), Material.CreateDefault(), new Model("model", mesh), new Camera(),
                Background.CreateSunSky(0, 0, 1, "original"), Background.CreateUniform(1, 1, 1, 1), new Tonemapping(), new RenderSettings(), new Scene(), new Renderer(context) };
            // IsValid is found by reflection because each object is held only as IDisposable. A
            // type without that property makes GetProperty return null and the call throw.
            Func<IDisposable, bool> isValid = x => (bool)x.GetType().GetProperty("IsValid").GetValue(x);

            Assert.All(objects, x => Assert.True(isValid(x), x.GetType().Name));
            // Disposal runs in reverse order of creation, so the renderer goes before the context
            // it was built from and the model before its mesh.
            foreach (var x in objects.Reverse())
            {
                x.Dispose();
            }
            Assert.All(objects, x => Assert.False(isValid(x), x.GetType().Name));
        }
    }
}
